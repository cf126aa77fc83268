using Redux;
using Unpax.Models;
using Unpax.ReduxActions;
using Unpax.Utils;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Unpax {
	/// <summary>
	/// Progress window: extracts the archive on a worker thread into a folder beside it named after
	/// it, following the progress through a store, and closes when extraction ends.
	/// </summary>
	public partial class Form1 : Form {
		private readonly ManualResetEvent cancelNotify = new ManualResetEvent(false);
		private readonly IStore<ProgressStore> store = new Store<ProgressStore>(Reduce, new ProgressStore());
		private bool finished = false;

		public Form1() {
			InitializeComponent();
		}

		private static ProgressStore Reduce(ProgressStore state, IAction action) {
			if(action is UpdateRateAction rate) return new ProgressStore { rate = rate.Rate, lastFile = state.lastFile };
			if(action is UpdateFileAction file) return new ProgressStore { rate = state.rate, lastFile = file.File };
			return state;
		}

		/// <summary>
		/// Starts extracting srcPath and returns this form at once, to be run as the main window.
		/// </summary>
		public Form Expand(string srcPath) {
			// The worker posts to the window before it is shown, so its handle is made here.
			CreateHandle();
			store.Subscribe(state => BeginInvoke((Action)(() => {
				progressBar1.Value = (int)(state.rate * progressBar1.Maximum);
				label1.Text = state.lastFile;
			})));

			var fullPath = Path.GetFullPath(srcPath);
			var outDir = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath));
			new Thread(() => {
				Exception error = null;
				try {
					new ExtractTar(
						r => store.Dispatch(new UpdateRateAction(r)),
						f => store.Dispatch(new UpdateFileAction(f)),
						cancelNotify).Run(fullPath, outDir);
				} catch(Exception ex) {
					error = ex;
				}
				BeginInvoke((Action)(() => {
					if(error != null) MessageBox.Show(this, error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					finished = true;
					Close();
				}));
			}) { IsBackground = true }.Start();
			return this;
		}

		private void button1_Click(object sender, EventArgs e) {
			cancelNotify.Set();
		}

		/// <summary>
		/// Closing the window cancels like the button; it closes once the extraction has stopped.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
			if(finished) return;
			cancelNotify.Set();
			e.Cancel = true;
		}
	}
}
