using System;
using System.ComponentModel;

namespace Mivoto.Util
{
    /// <summary>
    /// Lets a form's components container dispose a subscription together with the form.
    /// </summary>
    public class DisposableComponentWrapper : Component
    {
        private readonly IDisposable disposable;

        public DisposableComponentWrapper(IDisposable disposable)
        {
            this.disposable = disposable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposable.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
