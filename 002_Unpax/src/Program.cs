/*
 * Needs an existing file path as the first argument and returns 1 without one. Otherwise it runs
 * the form returned by Form1's Expand for that path and returns 0.
 */
using Unpax.Utils;
using System;
using System.IO;
using System.Windows.Forms;

namespace Unpax {
	static class Program {
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static int Main(string[] args) {
			if(args.Length < 1) return 1;
			var srcPath = args[0];
			if(!File.Exists(srcPath)) return 1;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			var asyncForm = new Form1().Expand(srcPath);
			Application.Run(asyncForm);
			return 0;
		}
	}
}
