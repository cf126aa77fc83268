namespace UIParts
{
	/// <summary>
	/// A file is being uploaded.
	/// </summary>
	public class UploadInProgressControl : SyncProgressControl
	{
		public UploadInProgressControl() : base("アップロードしています…")
		{
		}
	}
}
