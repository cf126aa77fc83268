/*
 * Starts an asynchronous upload of an UpRoot and reports through the given progress reporter.
 */
using Mivoto.Util.Resume2;
using System.Threading.Tasks;

namespace Mivoto.Interfaces.Resume2
{
    public interface IUploader2
    {
        Task StartAsync(UpRoot upRoot, IProgressReporter progressReporter);
    }
}
