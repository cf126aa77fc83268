using System;
using Libms2.Utils;
using System.Diagnostics;
using static System.Environment;
using System.IO;

namespace Libms2.Model
{
    /// <summary>
    /// Field initializers run at construction, so the version is read from kernel32.dll on disk
    /// each time; where there is none (Mono off Windows), the system's own version.
    /// </summary>
    public class UsersDevicesRequest
    {
        public string description = MachineName ?? "";
        public string detail = MachineName ?? "";
        public string os = "Windows";
        public string version = File.Exists(Kernel32) ? FileVersionInfo.GetVersionInfo(
            Kernel32).FileVersion : OSVersion.Version.ToString();
        private static readonly string Kernel32 = Path.Combine(SystemDirectory, "kernel32.dll");
        public string uuid = ComputerUuid();

        /// <summary>
        /// As AuthRequest's headers: where the machine's UUID can't be read (no WMI under Mono), none.
        /// </summary>
        private static string ComputerUuid()
        {
            try
            {
                return ComputerSpecific.GetComputerUuid();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
