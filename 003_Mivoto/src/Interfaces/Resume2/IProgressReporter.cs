/*
 * Exposes the token that is cancelled when the user cancels.
 */
using System.Threading;

namespace Mivoto.Interfaces.Resume2
{
    public interface IProgressReporter
    {
        CancellationToken UserCancel { get; }
    }
}
