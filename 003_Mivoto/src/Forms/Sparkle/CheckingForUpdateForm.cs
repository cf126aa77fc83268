/*
 * Shows the progress window that NetSparkleUpdater displays while it checks for updates. Closing
 * the window by any route raises UpdatesUIClosing through the wrapper built by AcceptOnceUsecase.
 */
using Mivoto.Usecases;
using System;
using System.Windows.Forms;

namespace Mivoto.Forms.Sparkle
{
    public partial class CheckingForUpdateForm : Form, NetSparkleUpdater.Interfaces.ICheckingForUpdates
    {
        private readonly Action _onClose;

        public CheckingForUpdateForm(AcceptOnceUsecase acceptOnceUsecase)
        {
            // The wrapper is created before InitializeComponent, so it is already set when a
            // FormClosing event can fire.
            _onClose = acceptOnceUsecase.Create(() => UpdatesUIClosing?.Invoke(this, EventArgs.Empty));

            InitializeComponent();
            _page.Image = Mivoto.Properties.Resources.FormIco.ToBitmap();
        }

        public event EventHandler UpdatesUIClosing;

        /// <summary>
        /// Both explicit interface members simply forward to the Form's own Close and Show.
        /// </summary>
        void NetSparkleUpdater.Interfaces.ICheckingForUpdates.Close()
        {
            Close();
        }

        void NetSparkleUpdater.Interfaces.ICheckingForUpdates.Show()
        {
            Show();
        }

        private void CheckingForUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _onClose();
        }
    }
}
