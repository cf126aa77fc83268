/*
 * Immutable event data for a connection-state change: the new state, a login name, a retry count
 * and a seconds value, all set at construction and exposed read-only.
 */
using System;

namespace Mivoto.EventArgClasses
{
	public class ConnStateChangedEventArgs : EventArgs
	{
		MivotoConnState cstate;
		string loginName;
		int retryCount;
		int secondsAfter;

		public ConnStateChangedEventArgs(MivotoConnState cstate, string loginName, int retryCount, int secondsAfter)
		{
			this.cstate = cstate;
			this.loginName = loginName;
			this.retryCount = retryCount;
			this.secondsAfter = secondsAfter;
		}

		public MivotoConnState ConnState => cstate;

		public string LoginName => loginName;

		public int RetryCount => retryCount;

		public int SecondsAfter => secondsAfter;
	}
}
