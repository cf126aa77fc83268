using System;

namespace Mivoto.Usecases
{
    /// <summary>
    /// MivotoSync の同期ルートを置くフォルダ
    /// </summary>
    public class ManageMivotoSyncRootFolderUsecase
    {
        /// <summary>
        /// The user's profile folder, where a sync root goes unless another is chosen.
        /// </summary>
        public string GetDefaultMivotoSyncRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        /// Where the next new sync root goes. Nothing in the program chooses another folder, so it
        /// is the default one.
        /// </summary>
        public string GetNextTimeMivotoSyncRootFolder()
        {
            return GetDefaultMivotoSyncRootFolder();
        }
    }
}
