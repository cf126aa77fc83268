/*
 * Builds the About window from its designer layout, then fills the version label, whose resource
 * text is a format string, with the assembly's informational version, or nothing when that
 * attribute is absent.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Mivoto
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            this.InitializeComponent();
            this.Icon = Mivoto.Properties.Resources.FormIco;
            _version.Text = string.Format(_version.Text, typeof(AboutForm).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
        }
    }
}
