/*
 * Asynchronously returns the folder nodes for a given id.
 */
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
    public interface IGetFolderNodesByIdApi
    {
        Task<FolderNode[]> GetFolderNodesById(string id);
    }
}
