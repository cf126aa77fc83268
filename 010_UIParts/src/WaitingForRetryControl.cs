namespace UIParts
{
	/// <summary>
	/// Asking for the server's changes failed; it is tried again shortly.
	/// </summary>
	public class WaitingForRetryControl : SyncProgressControl
	{
		public WaitingForRetryControl() : base("再試行を待っています…")
		{
		}
	}
}
