/*
 * Tests the Unpax tar extractor in two ways: a small ustar writer builds archives in memory, the
 * executable is run as a process (through mono on Mono) to check exit codes and the extracted
 * contents and times, and ExtractTar is run directly to check its checksum, path and cancel
 * errors. Each test instance gets its own temp folder, created in the constructor and deleted in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Unpax.Exceptions;
using Unpax.Utils;
using Xunit;

namespace Unpax.Tests
{
    public class UnpaxTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "unpax-" + Guid.NewGuid().ToString("N"));

        public UnpaxTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Writes a ustar archive; a name ending in '/' is a folder. Entries: (name, content, mtime).
        static byte[] Tar(params (string name, byte[] data, DateTime time)[] entries)
        {
            var tar = new MemoryStream();
            foreach (var (name, data, time) in entries)
            {
                // One 512-byte header per entry; fields that are never set stay zero bytes.
                var h = new byte[512];
                // Writes UTF-8 bytes at a field offset, so a name of Japanese characters takes
                // three bytes per character.
                void Put(int at, string s) => Encoding.UTF8.GetBytes(s).CopyTo(h, at);
                Put(0, name);
                Put(100, name.EndsWith("/") ? "0000755" : "0000644");
                Put(108, "0000000");
                Put(116, "0000000");
                // Size and mtime are octal, padded to 11 digits; a folder has null data and so a
                // size of 0. For example, 5 bytes gives 00000000005.
                Put(124, Convert.ToString(data?.Length ?? 0, 8).PadLeft(11, '0'));
                Put(136, Convert.ToString((long)(time - Epoch).TotalSeconds, 8).PadLeft(11, '0'));
                // The checksum field must be spaces while the header is summed; it is overwritten
                // below.
                Put(148, "        ");
                h[156] = (byte)(name.EndsWith("/") ? '5' : '0');
                Put(257, "ustar\000");
                // The checksum is the sum of all header bytes, written as six octal digits
                // followed by NUL and a space.
                Put(148, Convert.ToString(h.Sum(b => b), 8).PadLeft(6, '0') + "\0 ");
                tar.Write(h, 0, 512);
                if (data == null) continue;
                tar.Write(data, 0, data.Length);
                // Pads the data to the next 512-byte boundary: 200000 bytes leave a remainder of
                // 320, so 192 zero bytes follow, and an exact multiple gets 0.
                tar.Write(new byte[(512 - data.Length % 512) % 512], 0, (512 - data.Length % 512) % 512);
            }
            // Two zero blocks mark the end of the archive.
            tar.Write(new byte[1024], 0, 1024);
            return tar.ToArray();
        }

        static Process Start(string args, bool display)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Unpax.exe");
            var onMono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {args}" : args)
            {
                UseShellExecute = false, RedirectStandardError = true
            };
            // With DISPLAY removed no window can open, so the test sees only the exit code and
            // stderr.
            if (!display) psi.EnvironmentVariables.Remove("DISPLAY");
            return Process.Start(psi);
        }

        static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

        // Runs the extractor the way Form1 does; the file callback may cancel.
        Exception Extract(byte[] tar, Action<string, ManualResetEvent> onFile = null)
        {
            var path = Path.Combine(dir, "a.tar");
            File.WriteAllBytes(path, tar);
            var cancel = new ManualResetEvent(false);
            // The same event goes to the file callback and to the extractor, so a callback can
            // cancel. The log callback ignores its input, and the output goes to folder "a" beside
            // the archive.
            return Record.Exception(() => new ExtractTar(r => { }, f => onFile?.Invoke(f, cancel), cancel).Run(path, Path.Combine(dir, "a")));
        }

        [Fact]
        public void ExtractsBesideTheArchiveWithContentsAndTimes()
        {
            var big = new byte[200000];
            new Random(1).NextBytes(big);
            var files = new Dictionary<string, (byte[], DateTime)>
            {
                ["top/a.txt"] = (Bytes("alpha"), new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Utc)),
                ["top/sub/big.bin"] = (big, new DateTime(2010, 7, 8, 9, 10, 11, DateTimeKind.Utc)),
                ["top/sub/deep/日本語.txt"] = (Bytes("ニ"), new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)),
                ["root.txt"] = (new byte[0], new DateTime(1999, 12, 31, 23, 59, 59, DateTimeKind.Utc)),
            };
            var dirTime = new DateTime(2005, 5, 5, 5, 5, 5, DateTimeKind.Utc);
            // Folders come first with null data, so their headers have type '5' and no data blocks
            // follow them.
            var entries = new[] { "top/", "top/sub/", "top/sub/deep/" }.Select(d => (d, (byte[])null, dirTime))
                .Concat(files.Select(f => (f.Key, f.Value.Item1, f.Value.Item2))).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "archive.tar"), Tar(entries));

            // The output is expected in a folder named "archive" beside archive.tar.
            var p = Start($"\"{Path.Combine(dir, "archive.tar")}\"", true);
            Assert.True(p.WaitForExit(60000), "Unpax did not finish");
            Assert.Equal(0, p.ExitCode);
            foreach (var f in files)
            {
                var path = Path.Combine(dir, "archive", f.Key);
                Assert.Equal(f.Value.Item1, File.ReadAllBytes(path));
                Assert.Equal(f.Value.Item2, File.GetLastWriteTimeUtc(path));
            }
        }

        [Fact]
        public void NoArgumentOrMissingFileExitsOneWithoutWindow()
        {
            foreach (var args in new[] { "", $"\"{Path.Combine(dir, "missing.tar")}\"" })
            {
                var p = Start(args, false);
                // Reads stderr to the end before waiting, so a full pipe cannot block the child
                // process.
                var err = p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(1, p.ExitCode);
                Assert.Equal("", err);
            }
        }

        [Fact]
        public void CorruptHeaderEndsWithItsMessage()
        {
            var tar = Tar(("one.txt", Bytes("1"), Epoch), ("two.txt", Bytes("2"), Epoch));
            // Offset 1024 is the second header (header 512 plus one data block), so flipping a bit
            // in its name leaves the first entry valid and makes the second fail its checksum.
            tar[1024 + 1] ^= 1;
            var ex = Assert.IsType<TarException>(Extract(tar));
            Assert.Equal("ヘッダに記録されたチェックサムと計算されたチェックサムの値が一致しない", ex.Message);
        }

        [Fact]
        public void EntryOutsideTheOutputFolderIsRefused()
        {
            // The folder entry is extracted first, then the entry that climbs out of the output
            // folder is refused and nothing is written outside it.
            var ex = Extract(Tar(("ok/", null, Epoch), ("../x", Bytes("x"), Epoch)));
            Assert.IsType<TarNativeException>(ex);
            Assert.False(File.Exists(Path.Combine(dir, "x")));
            Assert.True(Directory.Exists(Path.Combine(dir, "a", "ok")));
        }

        [Fact]
        public void CancelStopsTheExtraction()
        {
            // Cancel is set in the first file callback, and the assertions below show that neither
            // file gets written.
            var ex = Extract(Tar(("one.txt", Bytes("1"), Epoch), ("two.txt", Bytes("2"), Epoch)), (f, cancel) => cancel.Set());
            Assert.Equal("処理がキャンセルされました", Assert.IsType<TarCancelException>(ex).Message);
            Assert.False(File.Exists(Path.Combine(dir, "a", "one.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "a", "two.txt")));
        }
    }
}
