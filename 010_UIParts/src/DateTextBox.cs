using System;
using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// A text box holding one date as yyyy-MM-dd, picked from a calendar that drops down on a
    /// click, F4 or Alt+Down; Delete or Backspace empties it. Set ReadOnly so that only the
    /// calendar writes it.
    /// </summary>
    public class DateTextBox : TextBox
    {
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ShowCalendar();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                Text = "";
                e.Handled = e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down))
            {
                ShowCalendar();
                e.Handled = true;
            }
        }

        private MonthCalendar calendar;
        private ToolStripDropDown dropDown;

        /// <summary>
        /// One drop-down a box, kept until the box goes: Mono still holds a closed drop-down.
        /// </summary>
        private void ShowCalendar()
        {
            if (dropDown == null)
            {
                calendar = new MonthCalendar { MaxSelectionCount = 1 };
                dropDown = new ToolStripDropDown { Padding = Padding.Empty };
                dropDown.Items.Add(new ToolStripControlHost(calendar) { Margin = Padding.Empty, Padding = Padding.Empty });
                calendar.DateSelected += (sender, e) =>
                {
                    Text = e.Start.ToString("yyyy-MM-dd");
                    dropDown.Close();
                };
            }
            if (DateTime.TryParse(Text, out var date))
                calendar.SetDate(date);
            dropDown.Show(this, 0, Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dropDown?.Dispose();
            base.Dispose(disposing);
        }
    }
}
