/*
 * Stages of one download: waiting, transferring, then verifying the hash.
 */
namespace Mivoto.Util.Resume2.DL
{
    public enum DownStage
    {
        Waiting,
        InTransfer,
        VerifyHash,
    }
}
