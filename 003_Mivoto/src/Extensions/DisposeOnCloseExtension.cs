/*
 * Disposes a companion object when the form is disposed, which is later than closing, by hooking
 * the form's Disposed event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mivoto.Extensions
{
    static class DisposeOnCloseExtension
    {
        public static void DisposeOnClose(this Form form, IDisposable disposable)
        {
            if (form is IComponent c)
            {
                c.Disposed += (_, __) =>
                {
                    // A null disposable is tolerated and skipped.
                    disposable?.Dispose();
                };
            }
            else
                throw new Exception();
        }
    }
}
