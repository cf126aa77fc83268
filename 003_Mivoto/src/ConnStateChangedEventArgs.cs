/*
 * Carries a connection-state change to event handlers, together with a login name, a retry count
 * and a delay in seconds, all fixed at construction and read-only afterwards. Also declares
 * NoConnectionInfoException, a parameterless exception with no message of its own.
 */
using System;

namespace Mivoto
{
    public class ConnStateChangedEventArgs : EventArgs
    {
        private MivotoConnState cstate;
        private string loginName;
        private int retryCount;
        private int secondsAfter;

        /// <summary>
        /// Values are stored exactly as given, with no checks, so a null login name or negative
        /// counts pass straight through.
        /// </summary>
        public ConnStateChangedEventArgs(MivotoConnState cstate, string loginName, int retryCount, int secondsAfter)
        {
            this.cstate = cstate;
            this.loginName = loginName;
            this.retryCount = retryCount;
            this.secondsAfter = secondsAfter;
        }

        public MivotoConnState ConnState
        {
            get
            {
                return cstate;
            }
        }
        public string LoginName
        {
            get
            {
                return loginName;
            }
        }
        public int RetryCount
        {
            get
            {
                return retryCount;
            }
        }
        public int SecondsAfter
        {
            get
            {
                return secondsAfter;
            }
        }
    }

    public class NoConnectionInfoException : ApplicationException
    {
        public NoConnectionInfoException()
        {
        }
    }
}
