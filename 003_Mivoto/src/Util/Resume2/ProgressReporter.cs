using System.Threading;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// Hands a caller's cancellation token to an upload or download.
    /// </summary>
    public class ProgressReporter : IProgressReporter
    {
        public CancellationToken UserCancel { get; set; }
    }
}
