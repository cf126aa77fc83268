using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DokanNet;
using MivotoServer;
using Sharpbrake.Client;
using Xunit;
using FileAccess = DokanNet.FileAccess;

namespace Libafp2fuse.Tests
{
    /// <summary>
    /// The AFP client's jobs against the service stand-in's AFP server, each test on a data folder
    /// of its own: volume "proj" with readme.txt and docs/a.txt, and a hidden top folder.
    /// </summary>
    public class AfpDriverTests : IDisposable
    {
        static AfpDriverTests()
        {
            // As the program does at its start: code page 10001 is not in Mono.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private readonly string data = Path.Combine(Path.GetTempPath(), "afp-" + Guid.NewGuid().ToString("N"));
        private readonly string proj;
        private AfpServer server;
        private readonly List<AFPDriver> drivers = new List<AFPDriver>();
        private readonly List<AFPReconnectStatus> statuses = new List<AFPReconnectStatus>();
        private readonly AFPDriver afp;

        public AfpDriverTests()
        {
            proj = Path.Combine(data, "proj");
            Directory.CreateDirectory(Path.Combine(proj, "docs"));
            Directory.CreateDirectory(Path.Combine(data, ".trash"));
            File.WriteAllText(Path.Combine(data, "server.json"), "{\"users\":[{\"login\":\"alice\",\"password\":\"s3cret\",\"plan\":\"x\"}],\"other\":1}");
            File.WriteAllText(Path.Combine(proj, "readme.txt"), "hello afp");
            File.WriteAllText(Path.Combine(proj, "docs", "a.txt"), "aaa");
            server = new AfpServer(data, 0);
            server.Start();
            afp = Connect("s3cret");
        }

        public void Dispose()
        {
            foreach (var d in drivers) d.Disconnect();
            server.Stop();
            Directory.Delete(data, true);
        }

        private AFPDriver Connect(string password)
        {
            var d = new AFPDriver(new AirbrakeNotifier(new AirbrakeConfig()))
                .WithUrl(new Uri($"afp://alice:{password}@127.0.0.1:{server.Port}/proj"));
            d.OnAFPReconnectStatusNotify = s => { lock (statuses) statuses.Add(s); };
            drivers.Add(d);
            d.Connect();
            return d;
        }

        private string Read(OpenedFork fork, int count, long offset)
        {
            var buf = new byte[count];
            var n = afp.Read(fork, buf, count, offset, 0);
            return Encoding.ASCII.GetString(buf, 0, (int)n);
        }

        private OpenedFork Open(string path, bool write = false) =>
            afp.OpenFile((FileEnt)afp.QueryObj(path), true, write, false, false);

        [Fact]
        public void ConnectsWithDhx2AndRefusesAWrongPassword()
        {
            Assert.True(afp.Alive);
            Assert.Equal(new[] { "proj" }, afp.QueryVols().Select(v => v.Name));
            var e = Assert.Throws<DSIException>(() => Connect("wrong"));
            Assert.Equal(-5023, e.ErrorCode);
        }

        [Fact]
        public void ListsFoldersBeforeFilesAndFindsNestedEntries()
        {
            var ents = afp.QueryEnts((IContainerEnt)afp.QueryObj("/"));
            Assert.Equal(new[] { "Dir: proj/docs", "File: proj/readme.txt" }, ents.Select(x => x.ToString()));
            Assert.Equal(9UL, ((FileEnt)ents[1]).Parms.AnyDataForkSize);
            Assert.IsType<FileEnt>(afp.QueryObj("/docs/a.txt"));
            Assert.Throws<FileNotFoundException>(() => afp.QueryObj("/docs/none.txt"));
            Assert.Throws<DirectoryNotFoundException>(() => afp.QueryObj("/none/a.txt"));
        }

        [Fact]
        public void ReadsAFileFromAnyOffsetUpToItsEnd()
        {
            var fork = Open("/readme.txt");
            Assert.Equal("hello afp", Read(fork, 100, 0));
            Assert.Equal("afp", Read(fork, 100, 6));
            Assert.Equal("", Read(fork, 100, 9));
            afp.Close(fork);
        }

        [Fact]
        public void CreatesWritesExtendsAppendsAndReadsBack()
        {
            var fork = afp.CreateFile((FileEnt)afp.CreateTemporaryEntry("/new.txt"), false, true, true, false, false);
            afp.Write(fork, Encoding.ASCII.GetBytes("0123456789"), 10, 0);
            afp.Write(fork, Encoding.ASCII.GetBytes("AB"), 2, 4);
            afp.SetLength(fork, 12);
            Assert.Equal("0123AB6789\0\0", Read(fork, 100, 0));
            afp.Close(fork);
            Assert.Throws<ObjectExistsException>(() => afp.CreateFile((FileEnt)afp.QueryObj("/new.txt"), false, true, true, false, false));

            // An append fork writes at the end, whatever offset it is given.
            var append = afp.OpenOrCreateFile((FileEnt)afp.QueryObj("/new.txt"), true, false, true, false, false);
            Assert.False(append.CreatedNew);
            afp.Write(append, Encoding.ASCII.GetBytes("xy"), 2, 0);
            afp.Close(append);
            Assert.Equal("0123AB6789\0\0xy", File.ReadAllText(Path.Combine(proj, "new.txt")));
        }

        [Fact]
        public void CreatesAFolderOnce()
        {
            afp.CreateDirectory("/docs/sub");
            Assert.True(Directory.Exists(Path.Combine(proj, "docs", "sub")));
            Assert.Throws<ObjectExistsException>(() => afp.CreateDirectory("/docs/sub"));
        }

        [Fact]
        public void RenamesMovesAndMakesMissingTargetFolders()
        {
            afp.MoveFile("/readme.txt", "/read.txt", false);
            afp.MoveFile("/read.txt", "/docs/new/read.txt", false);
            Assert.Equal("hello afp", File.ReadAllText(Path.Combine(proj, "docs", "new", "read.txt")));
            Assert.Throws<ObjectExistsException>(() => afp.MoveFile("/docs/a.txt", "/docs/new/read.txt", false));
            afp.MoveFile("/docs/a.txt", "/docs/new/read.txt", true);
            Assert.Equal("aaa", File.ReadAllText(Path.Combine(proj, "docs", "new", "read.txt")));
            Assert.False(File.Exists(Path.Combine(proj, "docs", "a.txt")));
            Assert.Equal(new[] { "Dir: proj/docs/new" }, afp.QueryEnts((IContainerEnt)afp.QueryObj("/docs")).Select(x => x.ToString()));
        }

        [Fact]
        public void DeletesFilesAndEmptyFoldersAndAnOpenFileOnClose()
        {
            Assert.Throws<DirNotEmptyException>(() => afp.DeleteDirectory("/docs"));
            afp.DeleteFile("/docs/a.txt");
            afp.DeleteDirectory("/docs");
            Assert.False(Directory.Exists(Path.Combine(proj, "docs")));

            var fork = Open("/readme.txt");
            Read(fork, 1, 0);
            afp.DeleteFile("/readme.txt");
            Assert.True(File.Exists(Path.Combine(proj, "readme.txt")));
            afp.Close(fork);
            Assert.False(File.Exists(Path.Combine(proj, "readme.txt")));
        }

        [Fact]
        public void LocksRangesAgainstOtherForksAndHonoursDenyModes()
        {
            OpenedFork f1 = Open("/readme.txt", true), f2 = Open("/readme.txt", true);
            afp.LockFile(f1, 0, 4, true);
            Assert.Throws<LockErrException>(() => afp.LockFile(f2, 2, 4, true));
            afp.LockFile(f2, 4, 4, true);
            afp.LockFile(f1, 0, 4, false);
            afp.LockFile(f2, 0, 4, true);

            var denying = afp.OpenFile((FileEnt)afp.QueryObj("/docs/a.txt"), true, false, false, true);
            Assert.Throws<DenyConflictException>(() => Open("/docs/a.txt", true));
            afp.Close(denying);
            afp.Close(Open("/docs/a.txt", true));
        }

        private class Quota : IQueryQuota
        {
            public long SpaceAmount => 1 << 20;
            public long SpaceUsed => 0;
        }

        /// <summary>
        /// DokanDriver.Start looks for a free drive letter, which only Windows has, so the test
        /// mounts the driver at G:\ as Start does and makes Windows' calls on what Dokan holds there.
        /// </summary>
        [Fact]
        public void DriveListsReadsWritesAndDescribesFiles()
        {
            var drive = new DokanDriver(new AirbrakeNotifier(new AirbrakeConfig())) { FS = afp, QQ = new Quota() };
            var mount = Task.Run(() => Dokan.Mount(drive, @"G:\", DokanOptions.NetworkDrive, 2, Dokan.Version, TimeSpan.FromSeconds(30), null, null));
            IDokanOperations ops = null;
            for (int i = 0; i < 100 && (ops = Dokan.GetMounted(@"G:\")) == null; i++) Thread.Sleep(50);
            Assert.Same(drive, ops);
            try
            {
                var dir = new DokanFileInfo { IsDirectory = true };
                Assert.Equal(NtStatus.Success, ops.CreateFile(@"\docs", FileAccess.GenericRead, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Directory, dir));
                Assert.Equal(NtStatus.Success, ops.FindFiles(@"\docs", out var files, dir));
                Assert.Equal(new[] { "a.txt:3" }, files.Select(f => f.FileName + ":" + f.Length));

                var file = new DokanFileInfo();
                var rw = FileAccess.ReadData | FileAccess.WriteData;
                Assert.Equal(NtStatus.Success, ops.CreateFile(@"\docs\b.txt", rw, FileShare.ReadWrite, FileMode.CreateNew, FileOptions.None, FileAttributes.Normal, file));
                Assert.Equal(NtStatus.Success, ops.WriteFile(@"\docs\b.txt", Encoding.ASCII.GetBytes("drive data"), out var written, 0, file));
                Assert.Equal(10, written);
                var buf = new byte[64];
                Assert.Equal(NtStatus.Success, ops.ReadFile(@"\docs\b.txt", buf, out var read, 0, file));
                Assert.Equal("drive data", Encoding.ASCII.GetString(buf, 0, read));
                Assert.Equal(NtStatus.Success, ops.GetFileInformation(@"\docs\b.txt", out var info, file));
                Assert.Equal(10, info.Length);
                Assert.Equal(FileAttributes.Normal, info.Attributes);
                ops.CloseFile(@"\docs\b.txt", file);
                Assert.Equal("drive data", File.ReadAllText(Path.Combine(proj, "docs", "b.txt")));

                // Without a quota every write that grows a file is refused.
                drive.QQ = null;
                Assert.Equal(NtStatus.Success, ops.CreateFile(@"\docs\c.txt", rw, FileShare.ReadWrite, FileMode.CreateNew, FileOptions.None, FileAttributes.Normal, file = new DokanFileInfo()));
                Assert.Equal(NtStatus.DiskFull, ops.WriteFile(@"\docs\c.txt", new byte[1], out written, 0, file));
                ops.CloseFile(@"\docs\c.txt", file);
                Assert.Equal(NtStatus.NoSuchFile, ops.GetFileInformation(@"\docs\none", out info, file));
            }
            finally
            {
                Assert.True(Dokan.Unmount('G'));
                Assert.True(mount.Wait(5000));
            }
        }

        [Fact]
        public void ReconnectsKeepingTheSessionOrDroppingItsState()
        {
            var fork = Open("/readme.txt", true);
            Assert.Equal("hello", Read(fork, 5, 0));

            // The link drops; the server keeps the session, so the open fork still works.
            server.Stop();
            server.Start();
            afp.Write(fork, Encoding.ASCII.GetBytes("HELLO"), 5, 0);
            Assert.Equal("HELLO afp", File.ReadAllText(Path.Combine(proj, "readme.txt")));
            Assert.Equal(new[] { AFPReconnectStatus.Reconnecting, AFPReconnectStatus.ReconnectedAndRecovered }, statuses.ToArray());

            // A new server knows no session: the client logs in afresh and drops its state.
            server.Stop();
            server = new AfpServer(data, server.Port);
            server.Start();
            Assert.Equal("proj", afp.QueryVols().Single().Name);
            Assert.Equal(AFPReconnectStatus.ReconnectedAndLost, statuses.Last());
            Assert.Empty(afp.GetOpenedForks());
            Assert.Equal("HELLO afp", Read(Open("/readme.txt"), 100, 0));
        }
    }
}
