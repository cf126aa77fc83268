namespace UIParts
{
	/// <summary>
	/// A file is being downloaded.
	/// </summary>
	public class DownloadInProgressControl : SyncProgressControl
	{
		public DownloadInProgressControl() : base("ダウンロードしています…")
		{
		}
	}
}
