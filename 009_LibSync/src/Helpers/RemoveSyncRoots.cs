using System;
using Microsoft.Win32;
using Vanara.PInvoke;

namespace LibSync.Helpers
{
    /// <summary>
    /// Finds the sync roots shown in Explorer by CloudShellIntegration and removes the chosen ones:
    /// the root is unregistered and its shell folder entries are deleted.
    /// </summary>
    public class RemoveSyncRoots
    {
        public class Detected
        {
            public string Clsid { get; set; }

            public string UserRoot { get; set; }
        }

        public void RemoveCloudShellIntegrationIf(Func<Detected, bool> predicate)
        {
            using (var clsids = Registry.CurrentUser.OpenSubKey(CloudShellIntegration.ClsidKey))
            {
                foreach (var clsid in clsids?.GetSubKeyNames() ?? new string[0])
                {
                    string userRoot;
                    using (var instance = clsids.OpenSubKey(clsid + @"\Instance"))
                    using (var bag = instance?.OpenSubKey("InitPropertyBag"))
                    {
                        if (!string.Equals(instance?.GetValue("CLSID") as string, CloudShellIntegration.DelegateFolderClsid, StringComparison.OrdinalIgnoreCase))
                            continue;
                        userRoot = bag?.GetValue("TargetFolderPath") as string;
                    }
                    if (userRoot == null || !predicate(new Detected { Clsid = clsid, UserRoot = userRoot }))
                        continue;
                    // The root may be unregistered already; its shell entries go all the same.
                    CldApi.CfUnregisterSyncRoot(userRoot);
                    CloudShellIntegration.Remove(clsid);
                }
            }
        }
    }
}
