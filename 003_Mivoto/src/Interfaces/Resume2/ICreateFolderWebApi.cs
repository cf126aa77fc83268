/*
 * Creates a named folder under a parent id and returns the new Item; the cancellation token is
 * optional.
 */
using System.Threading;
using System.Threading.Tasks;
using Libms2.Model;

namespace Mivoto.Interfaces.Resume2
{
    public interface ICreateFolderWebApi
    {
        Task<Item> CreateFolderAsync(string name, string parent_id, CancellationToken token = default(CancellationToken));
    }
}
