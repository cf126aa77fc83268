/*
 * Moves or renames a file or folder by id; the parent id and the new name are both optional.
 */
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
    public interface IMoveRenameFileFolderApi
    {
        Task<Item> MoveRenameFileAsync(string id, string parentId = null, string newName = null);
        Task<Item> MoveRenameFolderAsync(string id, string parentId = null, string newName = null);
    }
}
