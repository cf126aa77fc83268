namespace UIParts
{
	/// <summary>
	/// A sync pass is running.
	/// </summary>
	public class SyncInProgressControl : SyncProgressControl
	{
		public SyncInProgressControl() : base("同期しています…")
		{
		}
	}
}
