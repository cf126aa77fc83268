namespace Mivoto.Usecases
{
    /// <summary>
    /// MivotoSync の同期ルートに使えるフォルダか確かめる。The module registers it; nothing in the
    /// program asks it yet (no screen lets the user choose the folder), so it has no member.
    /// </summary>
    public class ValidateFolderForMivotoSyncUsecase
    {
    }
}
