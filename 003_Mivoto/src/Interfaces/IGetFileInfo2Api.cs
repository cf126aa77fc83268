/*
 * Looks up an Item by id, with a flag saying whether it is a folder.
 */
using Libms2.Model;

namespace Mivoto.Interfaces
{
    public interface IGetFileInfo2Api
    {
        Item GetFileInfo2(bool isFolder, string ffid);
    }
}
