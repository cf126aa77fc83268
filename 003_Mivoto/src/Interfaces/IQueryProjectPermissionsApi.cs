/*
 * Asynchronously reads the Permissions for a file or folder id.
 */
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
    public interface IQueryProjectPermissionsApi
    {
        Task<Permissions> QueryProjectPermissionsAsync(bool isFolder, string id);
    }
}
