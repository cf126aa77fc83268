/*
 * Builds a checklist of logs when the form loads: two Windows event logs, the files in the
 * configured log directory and the files of any STORM gateway install found, ordered by a weight
 * and pre-checked when they look like today's. Every action button is wired to
 * copyToDesktop_Click, which copies the checked logs into a timestamped desktop folder and then,
 * depending on the button, opens that folder or zips it. A zip may then be encrypted through
 * Encrypt, handed to the mail client through LaunchMailer, or both. Each Log travels from the load
 * handler to the click handler in its list item's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Mivoto.Util;

namespace Mivoto {
    public partial class LogCollectorForm : Form {

        /// <summary>
        /// Larger than any 14-digit yyyyMMddHHmmss value, so a multiple of it sets a group: event
        /// logs get 9w and 8w, configured-directory files 2w + T and STORM files w + T. T is always
        /// below w, so 2w + T never reaches 3w and groups never mix.
        /// </summary>
        private const long SortWeightAgainstYyyyMMddHHmmss = 100000000000000L;

        /// <summary>
        /// MAPISendMail results: 0 is success and 1 means the user cancelled; only values above 1
        /// are reported as failures.
        /// </summary>
        private const uint SUCCESS_SUCCESS = 0;
        private const uint MAPI_E_USER_ABORT = 1;

        public LogCollectorForm() {
            InitializeComponent();
        }

        private void LogCollectorForm_Load(object sender, EventArgs e) {
            var logInfoList = new List<Log>();

            logInfoList.Add(new Log {
                label =	"アプリケーション ログ",
                windowsLogName = "Application",
                logFileNameAs = "アプリケーション.evtx",
                defaultOn = true,
                order = SortWeightAgainstYyyyMMddHHmmss * 9
            });

            logInfoList.Add(new Log {
                label = "システム ログ",
                windowsLogName = "System",
                logFileNameAs = "システム.evtx",
                defaultOn = true,
                order = SortWeightAgainstYyyyMMddHHmmss * 8
            });

            // Files in the configured directory count as today's when their path holds the dashed
            // date; STORM files count as today's when it holds the compact date.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var todayNum = DateTime.Today.ToString("yyyyMMdd");

            // Unlike the STORM directories below, this path is not checked for existence before
            // listing.
            foreach (string path in Directory.GetFiles(Properties.Settings.Default.LogDirPath)
                    .OrderByDescending(path => path.ToLowerInvariant())) {
                logInfoList.Add(
                    new Log {
                        label = Path.GetFileName(path),
                        filePath = path,
                        defaultOn = path.Contains(today),
                        order = SortWeightAgainstYyyyMMddHHmmss * 2
                            + long.Parse(File.GetLastWriteTimeUtc(path).ToString("yyyyMMddHHmmss"))
                    }
                );
            }

            // Four possible install folders, with underscore or space in the name, under the
            // 32-bit and 64-bit Program Files variables.
            foreach (var storm in new[] {
                new STORM {
                    prefix = "STORM_Gateway 32-bit",
                    logDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\STORM_Gateway\CLIENT\log"))
                },
                new STORM {
                    prefix = "STORM Gateway 32-bit",
                    logDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\STORM Gateway\CLIENT\log"))
                },
                new STORM {
                    prefix = "STORM_Gateway 64-bit",
                    logDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramW6432%\STORM_Gateway\CLIENT\log"))
                },
                new STORM {
                    prefix = "STORM Gateway 64-bit",
                    logDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramW6432%\STORM Gateway\CLIENT\log"))
                }
            }) {
                if (!Directory.Exists(storm.logDir)) {
                    continue;
                }

                foreach (string path in Directory.GetFiles(storm.logDir)
                        .OrderByDescending(path => path.ToLowerInvariant())) {
                    logInfoList.Add(
                        new Log {
                            prefix = storm.prefix,
                            label = storm.prefix + ": " + Path.GetFileName(path),
                            filePath = path,
                            defaultOn = path.Contains(todayNum),
                            order = SortWeightAgainstYyyyMMddHHmmss
                                + long.Parse(File.GetLastWriteTimeUtc(path).ToString("yyyyMMddHHmmss"))
                        }
                    );
                }
            }

            // Negating CompareTo sorts by order descending; List.Sort is not stable, so items with
            // equal order may come out in any order.
            logInfoList.Sort((a, b) => -a.order.CompareTo(b.order));

            foreach (var logInfo in logInfoList) {
                var lvi = new ListViewItem(logInfo.label);
                // The click handler reads the Log back from Tag to decide how to collect it.
                lvi.Tag = logInfo;
                lvi.Checked = logInfo.defaultOn;
                logs.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Shared by all five buttons; sender chooses the path. Only makeZip and makeAes ask for a
        /// destination, while mailZip and mailAes keep the desktop defaults.
        /// </summary>
        private void copyToDesktop_Click(object sender, EventArgs e) {
            if (logs.CheckedItems.Count == 0) {
                MessageBox.Show("ログを選択してください");
                return;
            }

            // Minute resolution: a second run within the same minute reuses the same folder, and
            // the copies below overwrite what is already there.
            var dirName = @"MIVOTO ログ " + (string.Format("{0:yyyy-MM-dd HH-mm}", DateTime.Now));
            var dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), dirName);
            var zipPath = dirPath + ".zip";
            var aesPath = dirPath + ".zip.aes";

            if (sender == makeZip) {
                saveFileDialogZip.FileName = zipPath;

                if (saveFileDialogZip.ShowDialog() != DialogResult.OK) {
                    return;
                }

                zipPath = saveFileDialogZip.FileName;
            } else if (sender == makeAes) {
                saveFileDialogAes.FileName = aesPath;

                if (saveFileDialogAes.ShowDialog() != DialogResult.OK) {
                    return;
                }

                aesPath = saveFileDialogAes.FileName;
            }

            Directory.CreateDirectory(dirPath);

            foreach (var log in logs.CheckedItems.Cast<ListViewItem>()
                .Select(lvi => lvi.Tag as Log)) {
                if (log.filePath != null) {
                    // With a null prefix the name starts with a space, which Trim removes: prefix
                    // null and "a.log" give " a.log", then "a.log".
                    File.Copy(
                        log.filePath,
                        Path.Combine(dirPath, (log.prefix + " " + Path.GetFileName(log.filePath)).Trim()),
                        true
                    );
                } else if (log.windowsLogName != null) {
                    // The output name is relative, so the export lands in the working directory,
                    // dirPath. Where wevtutil can't be started, the log is left out of the others.
                    try {
                        using (var process = Process.Start(new ProcessStartInfo(
                            Path.Combine(Environment.SystemDirectory, "wevtutil.exe"),
                            @" epl """ + log.windowsLogName + @""" """ + log.logFileNameAs + @"""") {
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            WorkingDirectory = dirPath
                        })) {
                            // Waiting makes sure the .evtx file is complete before the folder is
                            // zipped; the exit code is not checked.
                            process.WaitForExit();
                        }
                    } catch (Exception ex) {
                        NLog.LogManager.GetCurrentClassLogger().Warn(ex, "Event log export failure: " + log.windowsLogName);
                    }
                }
            }

            // Copy only: the folder stays on the desktop and is opened through the shell; a
            // failure to open it is ignored before the form closes.
            if (sender == copyToDesktop) {
                try {
                    Process.Start(dirPath);
                } catch {}

                Close();
                return;
            }

            try {
                // ZipFile.CreateFromDirectory throws when the destination exists, so an earlier
                // file of that name is removed first.
                if (File.Exists(zipPath)) {
                    File.Delete(zipPath);
                }

                ZipFile.CreateFromDirectory(dirPath, zipPath);
            } catch {
                MessageBox.Show(strings.ZipLogFailed);
                return;
            }

            // The folder is removed only after a successful zip; when zipping fails it stays on
            // the desktop.
            Directory.Delete(dirPath, true);

            if (sender == mailZip) {
                LaunchMailer(zipPath);
                return;
            }

            // For AES the zip is only an intermediate at the default desktop path; it is deleted
            // once the encrypted copy is written.
            if (sender == makeAes) {
                Encrypt(zipPath, aesPath);
                File.Delete(zipPath);
                return;
            }

            if (sender == mailAes) {
                Encrypt(zipPath, aesPath);
                File.Delete(zipPath);
                LaunchMailer(aesPath);
                return;
            }
        }

        /// <summary>
        /// Streams the input file through an encryptor from MailAttachmentEncoder.Codec() into the
        /// output file. Disposing the CryptoStream before the output file writes the final padded
        /// block.
        /// </summary>
        private void Encrypt(string input, string output) {
            using (var outputFile = File.Create(output))
            using (var cryptoStream = new CryptoStream(outputFile, MailAttachmentEncoder.Codec().CreateEncryptor(),
                CryptoStreamMode.Write)) {
                using (var inputFile = File.OpenRead(input)) {
                    byte[] buf = new byte[4000];

                    while (true) {
                        int size = inputFile.Read(buf, 0, 4000);

                        // Read returns 0 only at end of file, which ends the copy loop.
                        if (size < 1) {
                            break;
                        }

                        cryptoStream.Write(buf, 0, size);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the mail client's compose window with one file attached, through Simple MAPI. The
        /// unmanaged attachment record is released on every path out, including a failed send or a
        /// missing DLL.
        /// </summary>
        private void LaunchMailer(string attachFilePath) {
            var mapiMessage = new MapiMessage();
            // position -1 tells MAPI not to place the attachment at any point in the message text.
            var mapiFileDesc = new MapiFileDesc {
                position = -1,
                name = Path.GetFileName(attachFilePath),
                path = attachFilePath
            };

            // Unmanaged block for exactly one MapiFileDesc, matching fileCount = 1 below.
            mapiMessage.files = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(MapiFileDesc)));

            try {
                // false because the block is fresh and holds no earlier structure to free.
                Marshal.StructureToPtr(mapiFileDesc, mapiMessage.files, false);

                try {
                    mapiMessage.fileCount = 1;

                    try {
                        // 0x1 is MAPI_LOGON_UI and 0x8 is MAPI_DIALOG: the client may prompt for
                        // logon and shows the message to the user rather than sending it directly.
                        var result = MAPISendMail(
                            IntPtr.Zero,
                            IntPtr.Zero,
                            mapiMessage,
                            (0x00000001 | 0x00000008),
                            0);

                        if (result > MAPI_E_USER_ABORT) {
                            MessageBox.Show(strings.MailerLaunchFailed);
                        }
                    } catch (DllNotFoundException) {
                        // No MAPI32.DLL: no mailer to start either.
                        MessageBox.Show(strings.MailerLaunchFailed);
                    }

                    return;
                } finally {
                    // Frees the strings StructureToPtr allocated inside the block; it must run
                    // before the block itself is freed.
                    Marshal.DestroyStructure(mapiMessage.files, typeof(MapiFileDesc));
                }
            } finally {
                Marshal.FreeCoTaskMem(mapiMessage.files);
            }
        }

        /// <summary>
        /// Ansi matches the ANSI Simple MAPI entry point, so the strings in MapiMessage and
        /// MapiFileDesc are marshaled as ANSI.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern uint MAPISendMail(IntPtr lhSession, IntPtr ulUIParam,
            MapiMessage lpMessage, uint flFlags, uint ulReserved);

        /// <summary>
        /// A list entry: either filePath (copied as a file) or windowsLogName with logFileNameAs
        /// (exported via wevtutil) is set; prefix goes in front of the copied file's name.
        /// </summary>
        private class Log {
            internal string label;
            internal string filePath;
            internal string windowsLogName;
            internal string logFileNameAs;
            internal string prefix;
            internal bool defaultOn;
            internal long order;

            public override string ToString() {
                return this.label;
            }
        }

        /// <summary>
        /// A candidate STORM install: its label prefix and the log folder to list.
        /// </summary>
        private class STORM {
            internal string prefix;
            internal string logDir;
        }

        /// <summary>
        /// Sequential layout mirrors the Simple MAPI message record; passed as a class, it is
        /// marshaled by reference as the pointer MAPISendMail expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiMessage {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        /// <summary>
        /// Field order mirrors the Simple MAPI file attachment record, which StructureToPtr lays
        /// out in unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiFileDesc {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }
    }
}
