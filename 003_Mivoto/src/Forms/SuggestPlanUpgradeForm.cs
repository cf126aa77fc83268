/*
 * Plan-upgrade prompt; callers read DialogResult (OK from _close, Retry from _visit) and
 * _neverAsk.
 */
using System.Windows.Forms;


namespace Mivoto.Forms
{
    public partial class SuggestPlanUpgradeForm : Form
    {
        public SuggestPlanUpgradeForm()
        {
            this.InitializeComponent();
            this.Icon = Properties.Resources.FormIco;
        }
    }
}
