namespace UIParts
{
	/// <summary>
	/// The server's changes are being asked for.
	/// </summary>
	public class RequestEventsInProgressControl : SyncProgressControl
	{
		public RequestEventsInProgressControl() : base("サーバーの変更を確認しています…")
		{
		}
	}
}
