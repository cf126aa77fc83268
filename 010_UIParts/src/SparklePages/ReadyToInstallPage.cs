/*
 * Shows that the update is ready, with an Install button that raises Install.
 */
using System;
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class ReadyToInstallPage : SparklePage
	{
		private readonly Button install;

		public ReadyToInstallPage() : base("更新の準備ができました。インストールを始めると Mivoto は終了します。")
		{
			install = AddButton("インストール", () => Install?.Invoke(this, EventArgs.Empty));
		}

		public event EventHandler Install;

		/// <summary>
		/// Enables or disables the button.
		/// </summary>
		public bool InstallEnabled
		{
			get => install.Enabled;
			set => install.Enabled = value;
		}
	}
}
