using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace LibRegistryShared.Helpers
{
    /// <summary>
    /// Tooltips that the shell extension shows on folders of the sync root: one value per folder
    /// path under HKCU\Software\Syvidor Inc.\Mivoto\Tooltips.
    /// </summary>
    public class DriveHelper
    {
        public const string TooltipsKey = @"Software\Syvidor Inc.\Mivoto\Tooltips";

        /// <summary>
        /// Writes the (folder path, tooltip) pairs in the background, one writer at a time under
        /// the mutex source; a call made before the source's last Reset is dropped.
        /// </summary>
        public void SetTooltips(IEnumerable<(string, string)> tooltips, MutexSource mutexSource)
        {
            var list = tooltips.ToArray();
            int generation;
            lock (mutexSource)
            {
                generation = mutexSource.Generation;
            }
            Task.Run(() =>
            {
                lock (mutexSource)
                {
                    if (generation != mutexSource.Generation)
                    {
                        return;
                    }
                    using (var key = Registry.CurrentUser.CreateSubKey(TooltipsKey))
                    {
                        foreach (var (path, tooltip) in list)
                        {
                            key.SetValue(path, tooltip);
                        }
                    }
                }
            });
        }
    }
}
