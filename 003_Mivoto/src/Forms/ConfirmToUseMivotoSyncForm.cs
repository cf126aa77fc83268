/*
 * Confirmation dialog: Enter triggers _yes, while Escape or _no closes it with Cancel.
 */
using System.Windows.Forms;
using Mivoto.Properties;

namespace Mivoto.Forms
{
    public partial class ConfirmToUseMivotoSyncForm : Form
    {
        public ConfirmToUseMivotoSyncForm()
        {
            InitializeComponent();
        }
    }
}
