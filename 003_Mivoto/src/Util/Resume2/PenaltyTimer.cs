/*
 * Waits before a retry for the retry count to the power 1.5 in seconds: counts 0, 1, 2, 3, 4 give
 * 0, 1, about 2.83, about 5.2 and 8 seconds. userCancel cuts any wait short with a cancellation
 * exception. Zero never waits but still throws when already cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2
{
    public class PenaltyTimer : IPenaltyTimer, IImmuablePenaltyTimer
    {
        private int currentRetryCount;
        private readonly CancellationToken userCancel;

        public PenaltyTimer(CancellationToken userCancel)
        {
            this.userCancel = userCancel;
        }

        public PenaltyTimer(CancellationToken userCancel, int retryCount)
        {
            this.userCancel = userCancel;
            currentRetryCount = retryCount;
        }

        public async Task WaitNext()
        {
            await Task.Delay(
                TimeSpan.FromSeconds(Math.Pow(currentRetryCount, 1.5)),
                userCancel);
            // The count rises only after a full wait; a cancelled wait throws first and leaves it
            // unchanged.
            currentRetryCount++;
        }

        /// <summary>
        /// Uses the given count and leaves currentRetryCount alone.
        /// </summary>
        public async Task WaitForNextBy(int retryCount)
        {
            await Task.Delay(
                TimeSpan.FromSeconds(Math.Pow(retryCount, 1.5)),
                userCancel);
        }
        
        public class Zero : IPenaltyTimer
        {
            private readonly CancellationToken userCancel;
            
            public Zero(CancellationToken userCancel)
            {
                this.userCancel = userCancel;
            }
            
            async Task IPenaltyTimer.WaitNext()
            {
                await Task.Delay(0, userCancel);
            }
        }
    }
}
