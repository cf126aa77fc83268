/*
 * Fetches event entries, either the latest ones or those after a given marker; both calls can be
 * cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using Libms2.Model;

namespace Mivoto.Interfaces
{
    public interface IGetEventsApi
    {
        Task<EventEntries[]> GetLatestEventAsync(CancellationToken cancellationToken);

        Task<EventEntries[]> GetEventsAfterAsync(string after, CancellationToken cancellationToken);
    }
}
