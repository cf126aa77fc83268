using System.Windows.Forms;

namespace Mivoto
{
    /// <summary>
    /// File > Preferences. How each project connects (automatically at start, on which drive) is
    /// chosen in the project window; the program has no other preference to set here.
    /// </summary>
    public partial class MountWayForm : Form
    {
        public MountWayForm()
        {
            this.InitializeComponent();
            this.Icon = Mivoto.Properties.Resources.FormIco;
        }
    }
}
