/*
 * Informational dialog whose only action, the close button, dismisses it.
 */
using System;
using System.Windows.Forms;

namespace Mivoto.Forms
{
    public partial class NoDirectFileBinForm : Form
    {
        public NoDirectFileBinForm()
        {
            this.InitializeComponent();
            // Assigned after InitializeComponent, so this icon wins over any icon the designer
            // resources applied.
            this.Icon = Mivoto.Properties.Resources.FormIco;
        }

        private void _close_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
