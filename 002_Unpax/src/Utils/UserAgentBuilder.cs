using System;
using System.Diagnostics;
using System.IO;

namespace Unpax.Utils {
	class UserAgentBuilder {
		public static string AppName_Version_Configuration() => $"{typeof(Program).Assembly.GetName().Name} {System.Windows.Forms.Application.ProductVersion} {Configuration()}";
		public static string Windows_OSPlatform_OSVersion() => $"Windows {(Environment.Is64BitOperatingSystem ? "64" : "32")}bit {FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "kernel32.dll")).FileVersion}";

		private static string Configuration() {
#if DEBUG
			return "Debug";
#else
			return "Release";
#endif
		}
	}
}
