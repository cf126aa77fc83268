/*
 * Maps folder ID "01" to "0" and back, and passes any other ID through unchanged, so
 * RecoverMyfolder then AntiRecoverMyfolder gives "01" for "01".
 */
namespace Mivoto.Usecases
{
    /// <summary>
    /// マイフォルダを 0 に移行
    /// </summary>
    public class RecoverMyfolderUsecase
    {
        public string RecoverMyfolder(string folderId)
        {
            switch (folderId)
            {
                case "01":
                    return "0";
                default:
                    return folderId;
            }
        }

        public string AntiRecoverMyfolder(string folderId)
        {
            switch (folderId)
            {
                // A "0" given to RecoverMyfolder stays "0", but here it becomes "01".
                case "0":
                    return "01";
                default:
                    return folderId;
            }
        }
    }
}
