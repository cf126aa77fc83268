/*
 * Confirmation dialog: activate closes it with DialogResult.Yes, cancel with Cancel.
 */
using System.Windows.Forms;
using Mivoto.Properties;

namespace Mivoto.Forms {
	public partial class BetaFeatureOptinForm : Form {
		public BetaFeatureOptinForm() {
			this.InitializeComponent();
			this.Icon = Resources.FormIco;
		}
	}
}
