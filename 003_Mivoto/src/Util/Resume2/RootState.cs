/*
 * Outcome of a transfer root: still waiting, succeeded, or failed.
 */
namespace Mivoto.Util.Resume2
{
    public enum RootState
    {
        Waiting,
        Success,
        Failed,
    }
}
