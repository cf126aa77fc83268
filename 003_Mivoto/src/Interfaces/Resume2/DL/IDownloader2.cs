/*
 * Starts an asynchronous download of a DownRoot and reports through the given progress reporter.
 */
using Mivoto.Util.Resume2.DL;
using Libms2.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mivoto.Interfaces.Resume2.DL
{
    public interface IDownloader2
    {
        Task StartAsync(DownRoot downRoot, IProgressReporter progressReporter);
    }
}
