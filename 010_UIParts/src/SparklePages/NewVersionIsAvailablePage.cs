/*
 * Offers a found update with Install, Later and Skip buttons, each of which only raises its event,
 * and a release-notes link that stays hidden until Navigate gives it a link.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	public class NewVersionIsAvailablePage : SparklePage
	{
		/// <summary>
		/// Tag holds the link that Navigate set, and the click starts it.
		/// </summary>
		private readonly LinkLabel releaseNotes = new LinkLabel { Dock = DockStyle.Bottom, Text = "リリースノート", Visible = false };

		public NewVersionIsAvailablePage() : base("新しいバージョンが利用できます。")
		{
			Body.Controls.Add(releaseNotes);
			releaseNotes.LinkClicked += (sender, e) => Process.Start((string)releaseNotes.Tag);
			// The button row flows right to left, so Install ends up rightmost, then Later, then
			// Skip; none sets a DialogResult.
			AddButton("インストール", () => Install?.Invoke(this, EventArgs.Empty));
			AddButton("後で", () => Later?.Invoke(this, EventArgs.Empty));
			AddButton("スキップ", () => Skip?.Invoke(this, EventArgs.Empty));
		}

		public event EventHandler Install;
		public event EventHandler Later;
		public event EventHandler Skip;

		public void SetVersion(string newVersion, string installedVersion)
		{
			// Replaces the whole message, including the one the constructor set.
			Message.Text = $"新しいバージョン {newVersion} が利用できます（お使いのバージョンは {installedVersion} です）。インストールしますか。";
		}

		/// <summary>Offers the release notes as a link that opens in the browser; none without a link.</summary>
		public void Navigate(string releaseNotesLink)
		{
			releaseNotes.Tag = releaseNotesLink;
			releaseNotes.Visible = !string.IsNullOrEmpty(releaseNotesLink);
		}
	}
}
