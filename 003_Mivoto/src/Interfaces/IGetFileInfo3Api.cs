/*
 * Looks up an Item by id and folder flag, also passing a fields string.
 */
using Libms2.Model;

namespace Mivoto.Interfaces
{
    public interface IGetFileInfo3Api
    {
        Item GetFileInfo3(bool isFolder, string ffid,string fields);
    }
}
