/*
 * Shows the page for a version the user chose to skip, with the form icon as its image.
 */
using System.Windows.Forms;

namespace Mivoto.Forms.Sparkle
{
    public partial class VersionIsSkippedByUserRequestForm : Form
    {
        public VersionIsSkippedByUserRequestForm()
        {
            InitializeComponent();
            _page.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
        }
    }
}
