using Libms2.Utils;
using System.Diagnostics;
using static System.Environment;
using System.IO;

namespace Libms2.Model
{
    /// <summary>
    /// Field initializers run at construction, so the version is read from kernel32.dll on disk
    /// each time and a missing file throws.
    /// </summary>
    public class UsersDevicesRequest
    {
        public string description = MachineName ?? "";
        public string detail = MachineName ?? "";
        public string os = "Windows";
        public string version = FileVersionInfo.GetVersionInfo(
            Path.Combine(SystemDirectory, "kernel32.dll")).FileVersion;
        public string uuid = ComputerSpecific.GetComputerUuid();
    }
}
