using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Mivoto.Util;
using Xunit;

namespace Mivoto.Tests
{
    /// <summary>The update check, the debug options and the log collector.</summary>
    [Collection("Settings")]
    public class UpdateAndDebugTests
    {
        /// <summary>
        /// Clicks the button and accepts the save dialog it opens (Mono's own dialog); any other
        /// dialog (an error message) is closed and its text returned.
        /// </summary>
        static string ClickAcceptingTheSaveDialog(Form owner, string buttonName)
        {
            string message = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != owner).ToArray())
                    {
                        var save = All(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                        if (save != null)
                            save.PerformClick();
                        else
                        {
                            message = dialog.Text + " " + string.Join(" ", All(dialog).Select(c => c.Text));
                            dialog.Close();
                        }
                    }
                };
                timer.Start();
                ((Button)owner.Controls.Find(buttonName, true).Single()).PerformClick();
            }
            return message;
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        static string[] Entries(Stream zip)
        {
            using (var archive = new ZipArchive(zip))
                return archive.Entries.Select(e => e.Name + ":" + new StreamReader(e.Open()).ReadToEnd()).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void TheLogCollectorZipsTheLogFolderAndItsEncryptedArchiveIsNoPlainZip()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var logDir = Directory.CreateDirectory(Path.Combine(root, "Logs")).FullName;
            var desktop = Directory.CreateDirectory(Path.Combine(root, "Desktop")).FullName;
            File.WriteAllText(Path.Combine(logDir, "Mivoto 2020-01-01.log"), "old");
            File.WriteAllText(Path.Combine(logDir, $"Mivoto {DateTime.Today:yyyy-MM-dd}.log"), "today");
            var settingsDir = Properties.Settings.Default.LogDirPath;
            var desktopVariable = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Properties.Settings.Default["LogDirPath"] = logDir;
            // Mono takes the desktop folder from this variable.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                using (var form = new LogCollectorForm())
                {
                    form.Show();
                    var logs = (ListView)form.Controls.Find("logs", true).Single();
                    // Today's log is chosen at the start; the Windows event logs (wevtutil) are not for this system.
                    Assert.Equal(new[] { $"Mivoto {DateTime.Today:yyyy-MM-dd}.log" },
                        logs.Items.Cast<ListViewItem>().Where(i => i.Checked && i.Text.EndsWith(".log")).Select(i => i.Text));
                    foreach (ListViewItem item in logs.Items)
                        item.Checked = item.Text.EndsWith(".log");

                    Assert.Null(ClickAcceptingTheSaveDialog(form, "makeZip"));
                    var zip = File.ReadAllBytes(Directory.GetFiles(desktop, "*.zip").Single());
                    Assert.Equal(new[] { "Mivoto 2020-01-01.log:old", $"Mivoto {DateTime.Today:yyyy-MM-dd}.log:today" }, Entries(new MemoryStream(zip)));

                    Assert.Null(ClickAcceptingTheSaveDialog(form, "makeAes"));
                    // The staging folder and the plain zip are gone: only the encrypted archive stays.
                    Assert.Equal(new[] { ".aes" }, Directory.GetFileSystemEntries(desktop).Select(Path.GetExtension));
                    var aes = File.ReadAllBytes(Directory.GetFiles(desktop, "*.zip.aes").Single());
                    Assert.Throws<InvalidDataException>(() => Entries(new MemoryStream(aes)));
                    using (var decrypted = new CryptoStream(new MemoryStream(aes), MailAttachmentEncoder.Codec().CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        var plain = new MemoryStream();
                        decrypted.CopyTo(plain);
                        plain.Position = 0;
                        Assert.Equal(Entries(new MemoryStream(zip)), Entries(plain));
                    }
                }
            }
            finally
            {
                Properties.Settings.Default["LogDirPath"] = settingsDir;
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktopVariable);
                Directory.Delete(root, true);
            }
        }
    }
}
