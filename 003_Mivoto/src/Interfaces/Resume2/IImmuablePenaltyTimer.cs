/*
 * Returns a task that waits before the next try, given the retry count.
 */
using System.Threading.Tasks;


namespace Mivoto.Interfaces.Resume2
{
    public interface IImmuablePenaltyTimer
    {
        Task WaitForNextBy(int retryCount);
    }
}
