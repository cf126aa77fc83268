/*
 * Writes, under HKEY_CURRENT_USER, a CLSID key with the display name, pin and sort values, icon,
 * in-process server, the Instance entry that points at the target folder, and the ShellFolder
 * values; it can also add a desktop NameSpace entry, and it always sets a NewStartPanel value.
 * Remove deletes all three by the CLSID string, and Dispose calls it only when removeOnDispose was
 * passed. CreateSubKey opens a key that already exists, so building the object again for the same
 * CLSID overwrites the values.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace LibSync.Helpers
{
    /// <summary>
    /// Shows a sync root in Explorer's navigation pane: the current user's registry entries of a
    /// shell folder (CLSID) whose instance is a delegate folder on the root's path.
    /// </summary>
    public sealed class CloudShellIntegration : IDisposable
    {
        internal const string ClsidKey = @"Software\Classes\CLSID\";
        internal const string NameSpaceKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\";
        internal const string NewStartPanelKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel";

        /// <summary>The shell's folder that shows a target folder (Instance CLSID).</summary>
        internal const string DelegateFolderClsid = "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}";

        private readonly string _clsid;
        private readonly bool _removeOnDispose;

        public CloudShellIntegration(Guid clsid, string displayName, string targetFolderPath, string iconModule,
            bool pinnedToNameSpaceTree, uint sortOrderIndex, FileAttributes targetAttributes, uint folderValueFlags,
            uint shellFolderAttributes, uint hideDesktopIcon, bool addToDesktopNameSpace, bool removeOnDispose)
        {
            // The "B" format wraps the GUID in braces; this exact text is the key name and value
            // name that Remove and RemoveSyncRoots look for.
            _clsid = clsid.ToString("B");
            _removeOnDispose = removeOnDispose;
            using (var key = Registry.CurrentUser.CreateSubKey(ClsidKey + _clsid))
            {
                key.SetValue("", displayName);
                key.SetValue("System.IsPinnedToNameSpaceTree", pinnedToNameSpaceTree ? 1 : 0, RegistryValueKind.DWord);
                // DWord values are written from an int; the unchecked cast keeps the bits of a
                // uint above int.MaxValue, so 0x80000000 becomes int.MinValue and is stored as
                // 0x80000000.
                key.SetValue("SortOrderIndex", unchecked((int)sortOrderIndex), RegistryValueKind.DWord);
                // The ",0" suffix picks the module's first icon; ExpandString lets environment
                // variables in the path expand.
                using (var sub = key.CreateSubKey("DefaultIcon"))
                    sub.SetValue("", iconModule + ",0", RegistryValueKind.ExpandString);
                using (var sub = key.CreateSubKey("InProcServer32"))
                    sub.SetValue("", @"%systemroot%\system32\shell32.dll", RegistryValueKind.ExpandString);
                using (var sub = key.CreateSubKey("Instance"))
                    sub.SetValue("CLSID", DelegateFolderClsid);
                using (var sub = key.CreateSubKey(@"Instance\InitPropertyBag"))
                {
                    sub.SetValue("Attributes", (int)targetAttributes, RegistryValueKind.DWord);
                    sub.SetValue("TargetFolderPath", targetFolderPath, RegistryValueKind.ExpandString);
                }
                using (var sub = key.CreateSubKey("ShellFolder"))
                {
                    sub.SetValue("FolderValueFlags", unchecked((int)folderValueFlags), RegistryValueKind.DWord);
                    sub.SetValue("Attributes", unchecked((int)shellFolderAttributes), RegistryValueKind.DWord);
                }
            }
            if (addToDesktopNameSpace)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(NameSpaceKey + _clsid))
                    key.SetValue("", displayName);
            }
            using (var key = Registry.CurrentUser.CreateSubKey(NewStartPanelKey))
                key.SetValue(_clsid, unchecked((int)hideDesktopIcon), RegistryValueKind.DWord);
        }

        internal static void Remove(string clsid)
        {
            // With throwOnMissingSubKey false, keys that are absent are skipped, so Remove also
            // works after a partial install or a second call.
            Registry.CurrentUser.DeleteSubKeyTree(ClsidKey + clsid, false);
            Registry.CurrentUser.DeleteSubKeyTree(NameSpaceKey + clsid, false);
            // OpenSubKey gives null when the key is absent, and DeleteValue with false ignores a
            // missing value.
            using (var key = Registry.CurrentUser.OpenSubKey(NewStartPanelKey, true))
                key?.DeleteValue(clsid, false);
        }

        /// <summary>
        /// Without removeOnDispose, the entries stay in the registry after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_removeOnDispose)
                Remove(_clsid);
        }
    }
}
