/*
 * Deletes a file or a folder by its id, as separate operations.
 */
namespace Mivoto.Interfaces
{
    public interface IDeleteFileFolderApi
    {
        void DeleteFile(string id);
        void DeleteFolder(string id);
    }
}
