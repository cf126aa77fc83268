using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// A text box that shows a grey hint (PlaceholderText) while it is empty. The hint is a label
    /// over the box, not the box's text, so Text stays empty and TextChanged is not raised for it;
    /// a click on the hint goes to the box.
    /// </summary>
    public class PlaceholderTextBox : TextBox
    {
        private readonly Label placeholder = new Label
        {
            AutoSize = false,
            Dock = DockStyle.Fill,
            ForeColor = SystemColors.GrayText,
            TextAlign = ContentAlignment.MiddleLeft,
            UseMnemonic = false,
        };

        public PlaceholderTextBox()
        {
            placeholder.Click += (sender, e) => Focus();
            Controls.Add(placeholder);
        }

        public string PlaceholderText
        {
            get => placeholder.Text;
            set => placeholder.Text = value;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            placeholder.Visible = TextLength == 0;
            base.OnTextChanged(e);
        }
    }
}
