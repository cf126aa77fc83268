/*
 * Shows and edits two saved debug settings, opens the log folder and a log collector window, and
 * clears the digest registry. On load the saved settings are copied into the controls. Each change
 * handler writes its value back and saves at once, so there is no apply step. The REST access
 * checkbox stays hidden unless its setting is already on or the user Ctrl+clicks the Yes button.
 */
using Autofac;
using Libms2;
using Libms2.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Mivoto
{
    public partial class DEBUGForm : Form
    {
        private readonly MivotoClient client;
        private readonly Autofac.IComponentContext component;

        public DEBUGForm(MivotoClient client, Autofac.IComponentContext component)
        {
            InitializeComponent();
            this.client = client;
            this.component = component;
            Icon = Properties.Resources.FormIco;
        }

        private void DEBUGForm_Load(object sender, EventArgs e)
        {
            (Properties.Settings.Default.RecordLog ? rbYes : rbNo).Checked = true;
            // Checked is assigned first and Visible takes the same value, so the box starts hidden
            // when the setting is off. Setting it to true here raises CheckedChanged, which saves
            // the same value again.
            recordRestAPIAccessCheck.Visible = recordRestAPIAccessCheck.Checked = Properties.Settings.Default.RecordRestAPIAccess;
        }

        private void bSaveLog_Click(object sender, EventArgs e)
        {
            var dir = Properties.Settings.Default.LogDirPath;
            // CreateDirectory does nothing when the folder exists, so the shell is handed a folder
            // that is there.
            Directory.CreateDirectory(dir);
            Process.Start(dir);
        }

        private void bReviewLog_Click(object sender, EventArgs e)
        {
        }

        private void rbYes_CheckedChanged(object sender, EventArgs e)
        {
            // This runs for both directions, because checking rbNo unchecks rbYes in the shared
            // group box; in that case false is stored.
            Properties.Settings.Default.RecordLog = rbYes.Checked;
            Properties.Settings.Default.Save();
        }

        private void bLogCollect_Click(object sender, EventArgs e)
        {
            component.Resolve<LogCollectorForm>().Show();
        }

        private void recordRestAPIAccessCheck_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.RecordRestAPIAccess = recordRestAPIAccessCheck.Checked;
            Properties.Settings.Default.Save();
        }

        private void rbYes_Click(object sender, EventArgs e)
        {
            // ModifierKeys is read at the moment of the click, so only a Ctrl+click reveals the
            // checkbox; nothing shown here hides it again.
            if ((ModifierKeys & Keys.Control) != 0)
            {
                recordRestAPIAccessCheck.Show();
            }
        }

        private void bClearDigests_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "この操作は元に戻せません。本当に実行しますか。", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                DigestRegistry.Clear();
                MessageBox.Show(this, "完了しました。", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
