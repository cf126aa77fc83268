using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIParts.SparklePages
{
	/// <summary>
	/// The layout the update pages share: the program's image on the left, the page's message beside
	/// it (with whatever the page adds under the message) and the page's buttons along the bottom.
	/// </summary>
	public class SparklePage : UserControl
	{
		private readonly PictureBox picture = new PictureBox { Dock = DockStyle.Left, Width = 64, SizeMode = PictureBoxSizeMode.CenterImage };
		private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
		protected readonly Panel Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4) };
		protected readonly Label Message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

		protected SparklePage(string message)
		{
			Message.Text = message;
			Body.Controls.Add(Message);
			// Docking runs from the last control added to the first, so the body fills what is left.
			Controls.Add(Body);
			Controls.Add(picture);
			Controls.Add(buttons);
		}

		public Image Image
		{
			get => picture.Image;
			set => picture.Image = value;
		}

		/// <summary>Adds a button at the right end of the row; a DialogResult closes the modal form that shows the page.</summary>
		protected Button AddButton(string text, Action click, DialogResult dialogResult = DialogResult.None)
		{
			var button = new Button { Text = text, AutoSize = true, DialogResult = dialogResult };
			button.Click += (sender, e) => click();
			buttons.Controls.Add(button);
			return button;
		}
	}
}
