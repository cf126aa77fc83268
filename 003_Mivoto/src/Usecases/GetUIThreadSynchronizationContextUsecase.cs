/*
 * Delegate returning a SynchronizationContext, named for the UI thread.
 */
using System.Threading;
using System.Windows.Forms;

namespace Mivoto.Usecases
{
    public delegate SynchronizationContext GetUIThreadSynchronizationContextUsecase();
}
