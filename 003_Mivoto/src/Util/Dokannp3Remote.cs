using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Mivoto.Interfaces;
using Microsoft.Win32;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;

namespace Mivoto.Util {
    /// <summary>
    /// This class remembers every registry key and Map value it writes, so that Clear can remove
    /// exactly those and notify helper for each one.
    /// </summary>
    public class Dokannp3Remote {

        /// <summary>
        /// Dokan.NET P.3 Remote
        /// レジストリに設定された工デバイスのパスから 該当するネットワークドライブのパスを取得する
        /// </summary>
        /// <param name="lpDeviceName">The MS-DOS device name string for which the function will return the current mapping.<br/>
        /// The device name is a single name without a trailing colon.</param>
        /// <param name="lpTargetPath"> A pointer to the callerated buffer that receives a null-terminated<br/>
        /// string containing the current mapping for the device.<br/>
        /// The names in this buffer are formatted as device paths.</param>
        /// <param name="ucchMax"> The maximum number of TCHARs that can be stored into the buffer<br/>
        /// pointed to by lpTargetPath.</param>
        /// <returns>If the function succeeds, the return value is the number of TCHARs stored into the buffer pointed to by lpTargetPath.<br/>
        /// If the function fails, the return value is zero.</returns>
        [DllImport("kernel32.dll")]
        private static extern UInt32 QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Dokan.NET P.3 Remote
        /// 指定されたドライブの種類を特定
        /// </summary>
        /// <param name="lpRootPathName">root directory</param>
        /// <returns>See also for <see cref="GetDriveType"/></returns>
        [DllImport("kernel32.dll")]
        public static extern DriveType GetDriveType([MarshalAs(UnmanagedType.LPStr)] string lpRootPathName);

        /// <summary>
        /// ドライブの種類
        /// </summary>
        /// <remarks>
        /// デバイスのコードがC#の式型に合わせて定義
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa364939(v=vs.85).aspx
        /// </remarks>
        public enum DriveType : uint
        {
            /// <summary>
            /// The values start at 0 and follow the order of the Win32 DRIVE_* codes, so members
            /// must not be reordered or inserted.
            /// </summary>
            Unknown,
            Error,
            Removable, // Includes floppy disk and USB memory stick
            Fixed, // Includes hard disk incorporated in PC
            Remote, // Includes network drive
            CDROM,
            RAMDisk,
        }

        /// <summary> ネットワークドライブのパスを追加したキー </summary>
        List<string> keys = new List<string>();

        /// <summary> ネットワークドライブに引いたドライブのパス </summary>
        List<string> maps = new List<string>();

        /// <summary>
        /// airbrake must not be null, because every catch block in this class reports through it.
        /// </summary>
        public Dokannp3Remote(AirbrakeNotifier airbrake) {
            this.airbrake = airbrake;
        }

        private AirbrakeNotifier airbrake { get; }

        public IHelper4MacServer2 helper { get; set; }

        /// <summary>
        /// ドライブ追加し、レジストリにダミーの値を保証
        /// </summary>
        /// <param name="mountPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="hostName">ホスト名</param>
        /// <param name="shareName">共有名称</param>
        /// <param name="disableItemMail">新メールを無効にするか</param>
        /// <param name="disableShareLink">外部共有リンク機能を無効にするか</param>
        /// <param name="disableComment">共有リンクのコメント機能を無効にするか</param>
        public void Add(string mountPoint, string endPoint, string hostName, string shareName, bool disableItemMail, bool disableShareLink, bool disableComment) {
            lock (this) {
                try {
                    do {
                        if (mountPoint == null)
                            break;
                        // Only paths that begin with a drive letter and a colon, such as "Z:\",
                        // are accepted; anything else returns without writing to the registry.
                        if (mountPoint.Length < 2 || mountPoint[1] != ':')
                            break;
                        System.Diagnostics.Debug.WriteLine("Dokan.NET P.3 Remote: mountPoint=" + mountPoint);

                        var key = @"Software\Syvidor Inc.\Mivoto\Drives\" + mountPoint[0];
                        // The feature value is built by joining one-letter marks. For example,
                        // with only comments enabled the result is "w" + "d" + "c" = "wdc".
                        var feat = MivotoShlExt.MivotoFeatureMarks.FileWeb + MivotoShlExt.MivotoFeatureMarks.Metadata;
                        if (!disableComment)
                            feat += MivotoShlExt.MivotoFeatureMarks.FileComment;
                        if (!disableItemMail)
                            feat += MivotoShlExt.MivotoFeatureMarks.FileSend;
                        if (!disableShareLink)
                            feat += MivotoShlExt.MivotoFeatureMarks.FileLink;

                        using (var reg = Registry.CurrentUser.CreateSubKey(key)) {
                            System.Diagnostics.Debug.WriteLine("Dokan.NET P.3 Remote: hostName=" + hostName);
                            System.Diagnostics.Debug.WriteLine("Dokan.NET P.3 Remote: shareName=" + shareName);
                            reg.SetValue("RemoteName", string.Format(@"\\{0}\{1}", hostName, shareName));
                            System.Diagnostics.Debug.WriteLine("Dokan.NET P.3 Remote: endPoint=" + endPoint);
                            reg.SetValue("MivotoEndPoint", endPoint);
                            reg.SetValue("MivotoFeat", feat);
                            // The key is recorded only after its values are written, so Clear does
                            // not try to remove a key that failed halfway.
                            keys.Add(key);
                            helper?.AttachDrive(mountPoint[0] + "");
                        }

                        var gapDrive = new StringBuilder(260/*MAX_PATH*/);
                        // Only the "Z:" part is passed, because QueryDosDevice takes a device name
                        // without a trailing backslash.
                        var xr = Dokannp3Remote.QueryDosDevice(mountPoint.Substring(0, 2), gapDrive, 260/*MAX_PATH*/);
                        if (xr != 0) {
                            try {
                                System.Diagnostics.Debug.WriteLine("Dokan.NET P.3 Remote: QueryDosDevice result " + xr + " " + gapDrive);
                                var mapkey = @"SYSTEM\CurrentControlSet\services\dokannp3\Map";
                                using (var reg = Registry.LocalMachine.CreateSubKey(mapkey)) {
                                    //  計算機\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\dokannp3\Map\\HOSTNAME\SHNAME レジストリに追加
                                    string target = $@"\{hostName}\{shareName}";
                                    // The buffer can hold several strings separated by NUL
                                    // characters, and only the first mapping is stored.
                                    reg.SetValue(target, gapDrive?.ToString().Split(new char[] { '\0' })[0] ?? "");
                                    maps.Add(target);
                                    //  ipc$ を追加する
                                    string ipc = $@"\{hostName}\{"ipc$"}";
                                    // An ipc$ entry for the same host is registered next to the
                                    // share.
                                    reg.SetValue(ipc, "ipc");
                                    maps.Add(ipc);
                                    if (helper != null) {
                                        helper.AttachMap(target);
                                        helper.AttachMap(ipc);
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException) { }
                        }

                        // Only the last two labels of the host name are kept. For example,
                        // "srv.a.example.com" gives "example.com"; a name with no dots is used as
                        // it is.
                        string[] hdHostName = hostName.Split('.');
                        var hostDomain = hdHostName.Length >= 2
                            ? hdHostName[hdHostName.Length - 2] + "." + hdHostName[hdHostName.Length - 1]
                            : hdHostName[0];

                        Microsoft.Win32.Registry.SetValue(
                            @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + hostDomain,
                            "file",
                            1
                        );
                    } while (false);
                }
                catch (Exception ex) {
                    // Any failure, including a null hostName reaching Split, is reported as a
                    // warning and not rethrown.
                    airbrake.NotifyAsync(ex, null, Severity.Warning);
                }
            }
        }

        /// <summary>
        /// ドライブ削除
        /// </summary>
        public void Clear() {
            lock (this) {
                try {
                    foreach (string key in keys) {
                        // The stored key path is split into its parent key and the last name,
                        // which is the drive letter. For example, "...\Drives\Z" gives the parent
                        // "...\Drives" and "Z".
                        using (var reg = Registry.CurrentUser.OpenSubKey(System.IO.Path.GetDirectoryName(key), true)) {
                            reg?.DeleteSubKey(System.IO.Path.GetFileName(key), false);
                            helper?.DetachDrive(System.IO.Path.GetFileName(key));
                        }
                    }
                    keys.Clear();
                    // This OpenSubKey returns null if the Map key does not exist; if maps holds
                    // entries, the exception that follows is caught below.
                    using (var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\dokannp3\Map", true)) {
                        foreach (string target in maps) {
                            // A value that is already gone is skipped, so a repeated entry does
                            // not stop the loop.
                            reg.DeleteValue(target, false);
                            if (helper != null)
                                helper.DetachMap(target);
                        }
                    }
                    maps.Clear();
                }
                catch (Exception ex) {
                    airbrake.NotifyAsync(ex, null, Severity.Warning);
                }
            }
        }

        /// <summary>
        /// ローカルフォルダにメール添付機能を有効化 ver3
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="disableItemMail"></param>
        /// <param name="enableStormUpload"></param>
        /// <param name="enableResumeUpload"></param>
        public void ActivateLocalDriveFeatures(string endPoint, bool disableItemMail, bool enableStormUpload, bool enableResumeUpload) {
            var drives = System.Environment.GetLogicalDrives();
            foreach (string drive in drives) {
                var driveType = Dokannp3Remote.GetDriveType(drive);
                // This range depends on the enum order. It includes Remote, so network drives also
                // get the local features.
                if (driveType >= Dokannp3Remote.DriveType.Removable && driveType <= Dokannp3Remote.DriveType.RAMDisk) {
                    // The lock is taken per drive, so Add or Clear may run between drives.
                    lock (this) {
                        try {
                            var key = @"Software\Syvidor Inc.\Mivoto\Drives\" + drive[0];
                            using (var reg = Registry.CurrentUser.CreateSubKey(key)) {
                                var feat = "";
                                if (!disableItemMail)
                                    feat += MivotoShlExt.MivotoFeatureMarks.FileLocalSend;
                                if (enableStormUpload)
                                    feat += MivotoShlExt.MivotoFeatureMarks.StormUpload;
                                if (enableResumeUpload)
                                    feat += MivotoShlExt.MivotoFeatureMarks.ResumeUpload;

                                reg.SetValue("MivotoEndPoint", endPoint);
                                reg.SetValue("MivotoFeat", feat);
                                // keys is shared with Add, so Clear also removes these local drive
                                // keys.
                                keys.Add(key);
                                helper?.AttachDrive(drive[0] + "");
                            }
                        }
                        catch (Exception ex) {
                            airbrake.NotifyAsync(ex, null, Severity.Warning);
                        }
                    }
                }
            }
        }
    }
}
