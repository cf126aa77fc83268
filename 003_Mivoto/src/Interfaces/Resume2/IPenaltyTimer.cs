/*
 * Returns a task that waits before the next attempt; it takes no arguments.
 */
using System.Threading.Tasks;

namespace Mivoto.Interfaces.Resume2
{
    public interface IPenaltyTimer
    {
        Task WaitNext();
    }
}
