using System.Collections.Generic;
using LibRegistryShared.Models.Paths;
using Microsoft.Win32;

namespace LibRegistryShared.Services
{
    /// <summary>
    /// Keeps the shell menu's path models where the shell extension reads them: one subkey per
    /// model ("0", "1", ...) under HKCU\Software\Syvidor Inc.\Mivoto\Paths.
    /// </summary>
    public class PathsService
    {
        public const string PathsKey = @"Software\Syvidor Inc.\Mivoto\Paths";

        /// <summary>
        /// Replaces the models kept before with these.
        /// </summary>
        public void Update(IEnumerable<PathModel> paths)
        {
            lock (this)
            {
                Registry.CurrentUser.DeleteSubKeyTree(PathsKey, false);
                var index = 0;
                foreach (var path in paths)
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(PathsKey + @"\" + index++))
                    {
                        key.SetValue("PathPrefix", path.PathPrefix);
                        key.SetValue("Features", path.Features ?? "");
                        key.SetValue("PathMasking", (int)path.PathMasking, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
