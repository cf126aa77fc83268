/*
 * Checks the sync-root engine chain on a fresh temporary folder per test.
 * CloudEngine1.RegisterAsync yields a CloudEngine2, whose ConnectAsync yields the CloudEngine3
 * that creates, reads and changes placeholders. Listing, deleting and renaming are done through
 * CloudFilter as another program would, and the engine answers them with the delegates of a
 * CloudCallback. Dispose disposes the connected engine first, then unregisters the root and
 * deletes the folder, so each test must leave its engine in _engine3 or dispose it itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LibSync;
using Vanara.PInvoke;
using Xunit;

namespace LibSync.Tests
{
    /// <summary>
    /// The sync-root jobs of CloudEngine1/2/3 on a temporary folder. Listing, deleting and renaming
    /// are done as a program would, through the Cloud Files stand-in's CloudFilter.
    /// </summary>
    public class CloudEngineTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in the class registers with the same provider id.
        /// </summary>
        private static readonly Guid ProviderId = Guid.NewGuid();
        /// <summary>
        /// A fixed UTC time lets write times read back from the file system be compared exactly.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "libsync-" + Guid.NewGuid().ToString("N"));
        private CloudEngine2 _engine2;
        private CloudEngine3 _engine3;

        public CloudEngineTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            _engine3?.Dispose();
            // This runs even when a test never registered, and its result is not checked.
            CldApi.CfUnregisterSyncRoot(_root);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Identities are the UTF-8 bytes of short strings so they can be compared as byte arrays.
        /// </summary>
        private static byte[] Id(string id) => Encoding.UTF8.GetBytes(id);

        private string At(string name) => Path.Combine(_root, name);

        /// <summary>
        /// Stores both stages so Dispose can clean up the connection. alwaysFull is passed through
        /// to the registration.
        /// </summary>
        private async Task<CloudEngine3> ConnectAsync(CloudCallback callback, bool alwaysFull = false)
        {
            _engine2 = await new CloudEngine1().RegisterAsync(ProviderId, _root, "LibSyncTest", "1.0", alwaysFull: alwaysFull);
            return _engine3 = await _engine2.ConnectAsync(callback);
        }

        [Fact]
        public async Task RegisterKeepsTheRegisteredPolicyAndUnregisterRemovesTheRoot()
        {
            var engine1 = new CloudEngine1();
            // Verifying a root that is not registered yet, and unregistering it first, both go ahead.
            await engine1.RegisterAsync(ProviderId, _root, "LibSyncTest", "1.0", tryUnregisterFirst: true, verifyProviderName: true, alwaysFull: true);
            // The second registration asks for alwaysFull false. Yet the connected engine reports
            // AlwaysFull true, so registering again keeps the policy of the first registration.
            var engine2 = await engine1.RegisterAsync(ProviderId, _root, "LibSyncTest", "1.0", verifyProviderName: true, alwaysFull: false);
            using (var engine3 = await engine2.ConnectAsync(new CloudCallback()))
                Assert.True(engine3.AlwaysFull);

            await engine2.UnregisterAsync();
            // Once the root is gone, both a second unregister and a new connection fail with
            // Win32Exception.
            await Assert.ThrowsAsync<Win32Exception>(() => engine2.UnregisterAsync());
            await Assert.ThrowsAsync<Win32Exception>(() => engine2.ConnectAsync(new CloudCallback()));
        }

        [Fact]
        public async Task ListingTheRootAsksTheCallbackOnceForItsPlaceholders()
        {
            var asked = 0;
            var engine = await ConnectAsync(new CloudCallback
            {
                FetchPlaceholdersAsync = async arg =>
                {
                    // Counts calls, because the second listing below must not ask again.
                    asked++;
                    Assert.Equal(_root, arg.FilePath);
                    return new TransferPlaceholdersResult
                    {
                        Files = new[]
                        {
                            new CloudFileEntity { RelativePath = "a.txt", FileIdentity = Id("file-a"), LastWriteTime = Time, FileAttributes = FileAttributes.Normal, FileSize = 5 },
                            new CloudFileEntity { RelativePath = "docs", FileIdentity = Id("folder-docs"), LastWriteTime = Time, FileAttributes = FileAttributes.Directory },
                        },
                        EntriesProcessed = 2, PlaceholderTotalCount = 2, NoMoreFiles = true,
                    };
                },
            });

            // Listing order is not asserted, so paths are sorted before comparing.
            Assert.Equal(new[] { At("a.txt"), At("docs") }, CloudFilter.Enumerate(_root).OrderBy(p => p));
            CloudFilter.Enumerate(_root);
            Assert.Equal(1, asked);
            var file = engine.GetFileOrFolder(At("a.txt"));
            // The placeholder is created in sync but offline, since no data has been fetched for
            // it.
            Assert.True(file.IsPlaceholder && file.InSync == true && file.Offline);
            Assert.Equal(Id("file-a"), file.FileIdentity);
            Assert.Equal(5, file.FileLength);
            // LastWriteTime from the entry becomes the file's write time.
            Assert.Equal(Time, File.GetLastWriteTimeUtc(At("a.txt")));
            Assert.Equal(Id("folder-docs"), engine.GetFileOrFolder(At("docs")).FileIdentity);
        }

        [Fact]
        public async Task PlaceholdersAreCreatedWithTheirStateAndReadBack()
        {
            var engine = await ConnectAsync(new CloudCallback());
            engine.CreatePlaceholder(At("new.bin"), Id("1"), 10, FileAttributes.Normal, Time, inSync: false);
            engine.CreateInSyncFilePlaceholder(At("synced.bin"), Id("2"), 3, Time);
            // A folder created with on-demand population off is not offline, unlike the new file
            // placeholder.
            engine.CreateNotInSyncFolderPlaceholder(At("dir"), Id("3"), Time, disableOnDemandPopulation: true);
            File.WriteAllText(At("plain.txt"), "plain");

            var created = engine.GetFileOrFolder(At("new.bin"));
            Assert.True(created.IsPlaceholder && created.Offline);
            Assert.Equal(false, created.InSync);
            Assert.Equal(10, created.FileLength);
            Assert.Equal(Id("1"), created.FileIdentity);
            Assert.Equal(true, engine.GetFileOrFolder(At("synced.bin")).InSync);
            var dir = engine.GetFileOrFolder(At("dir"));
            Assert.True(dir.IsPlaceholder && !dir.Offline);
            Assert.Equal(false, dir.InSync);
            var plain = engine.GetFileOrFolder(At("plain.txt"));
            Assert.False(plain.IsPlaceholder);
            // A plain file is reported with InSync null rather than false, and a path that does
            // not exist gives null.
            Assert.Null(plain.InSync);
            Assert.Null(engine.GetFileOrFolder(At("missing")));
            // Four items: new.bin, synced.bin, dir and plain.txt.
            Assert.Equal(4, (await engine.GetFilesAsync(_root)).Count);

            engine.UpdatePinStatus(At("new.bin"), PinStatus.Pinned);
            Assert.True(engine.GetFileOrFolder(At("new.bin")).PinStatus == PinStatus.Pinned);
            // A path outside the sync root throws exactly Exception; Assert.Throws does not accept
            // derived types.
            Assert.Throws<Exception>(() => engine.CreatePlaceholder(Path.Combine(Path.GetTempPath(), "outside"), Id("4"), 1, FileAttributes.Normal, Time, false));
            // Creating a placeholder where one already exists throws Win32Exception.
            Assert.Throws<Win32Exception>(() => engine.CreateInSyncFilePlaceholder(At("new.bin"), Id("5"), 1, Time));
        }

        [Fact]
        public async Task HydrateWritesTheBytesOfTheFetchDataCallback()
        {
            var content = Encoding.ASCII.GetBytes("0123456789abcdef");
            var longerAsked = 0;
            var engine = await ConnectAsync(new CloudCallback
            {
                FetchDataAsync = async arg =>
                {
                    // Counts the requests for the 20-byte placeholder whose server data has only
                    // 16 bytes.
                    if (Encoding.UTF8.GetString(arg.FileIdentity) == "longer")
                        longerAsked++;
                    if (Encoding.UTF8.GetString(arg.FileIdentity) == "broken")
                        throw new IOException("download failed");
                    // Two chunks: the second request starts where the first one ended. Past the
                    // end of the content nothing is passed.
                    var length = (int)Math.Min(Math.Min(arg.Length, 10), content.Length - arg.FileOffset);
                    if (length > 0)
                        arg.TransferData(content.AsMemory((int)arg.FileOffset, length));
                },
            });
            engine.CreateInSyncFilePlaceholder(At("data.bin"), Id("data"), content.Length, Time);
            engine.CreateInSyncFilePlaceholder(At("broken.bin"), Id("broken"), 4, Time);
            engine.CreateInSyncFilePlaceholder(At("longer.bin"), Id("longer"), content.Length + 4, Time);

            engine.Hydrate(At("data.bin"));
            Assert.Equal(content, File.ReadAllBytes(At("data.bin")));
            Assert.False(engine.GetFileOrFolder(At("data.bin")).Offline);
            Assert.False(engine.IsFileOffline(At("data.bin")));

            // The IOException thrown in the callback reaches the caller as Win32Exception, and the
            // file stays offline.
            Assert.Throws<Win32Exception>(() => engine.Hydrate(At("broken.bin")));
            Assert.True(engine.IsFileOffline(At("broken.bin")));
            // A placeholder longer than the server's data fails once a request brings nothing,
            // rather than asking again and again.
            Assert.Throws<Win32Exception>(() => engine.Hydrate(At("longer.bin")));
            // Three requests: 10 bytes, 6 bytes and then the empty one that ends the hydration.
            Assert.Equal(3, longerAsked);
        }

        [Fact]
        public async Task InSyncIsMarkedAndPlainItemsBecomePlaceholders()
        {
            var engine = await ConnectAsync(new CloudCallback());
            engine.CreatePlaceholder(At("p.bin"), Id("p"), 2, FileAttributes.Normal, Time, inSync: false);
            engine.UpdateInSync(At("p.bin"), true);
            Assert.Equal(true, engine.GetFileOrFolder(At("p.bin")).InSync);
            // Replaces the identity of an existing placeholder and marks it in sync.
            engine.UpdateInSyncFilePlaceholderAndSetInSync(At("p.bin"), Id("p2"), 2, Time);
            Assert.Equal(Id("p2"), engine.GetFileOrFolder(At("p.bin")).FileIdentity);

            File.WriteAllText(At("local.txt"), "local");
            engine.ConvertFileToPlaceholderAndSetInSync(At("local.txt"), Id("l"), 5, Time);
            var file = engine.GetFileOrFolder(At("local.txt"));
            Assert.True(file.IsPlaceholder && file.InSync == true && !file.Offline);
            Assert.Equal(Id("l"), file.FileIdentity);
            // Converting a local file keeps its content and makes it a placeholder that is in sync
            // and not offline. Its write time is set from the given time.
            Assert.Equal("local", File.ReadAllText(At("local.txt")));
            Assert.Equal(Time, File.GetLastWriteTimeUtc(At("local.txt")));

            Directory.CreateDirectory(At("folder"));
            engine.ConvertFolderToPlaceholderNotInSync(At("folder"), Id("f"));
            var folder = engine.GetFileOrFolder(At("folder"));
            Assert.True(folder.IsPlaceholder && folder.InSync == false);

            // Marking a path that does not exist throws Win32Exception.
            Assert.Throws<Win32Exception>(() => engine.UpdateInSync(At("missing"), true));
        }

        [Fact]
        public async Task DeleteAndRenameGoAheadOnlyWhenTheCallbackAllowsThem()
        {
            // Rename completion arrives through a callback on its own, so the test waits on this
            // source with a timeout.
            var renamed = new TaskCompletionSource<RenameCompletionArg>();
            var engine = await ConnectAsync(new CloudCallback
            {
                DeleteAsync = async arg =>
                {
                    // Deletes are refused only for the identity "keep"; the exception's type tells
                    // the engine to refuse.
                    if (Encoding.UTF8.GetString(arg.FileIdentity) == "keep")
                        throw new UnauthorizedAccessException("no permission");
                },
                RenameAsync = async arg =>
                {
                    if (Path.GetFileName(arg.FilePath) == "refused.txt")
                        throw new UnauthorizedAccessException("no permission");
                },
                RenameCompletionAsync = async arg => renamed.TrySetResult(arg),
            });
            engine.CreateInSyncFilePlaceholder(At("gone.txt"), Id("gone"), 1, Time);
            engine.CreateInSyncFilePlaceholder(At("keep.txt"), Id("keep"), 1, Time);
            engine.CreateInSyncFilePlaceholder(At("old.txt"), Id("old"), 1, Time);

            // RecycleAsync returns true and the file is gone when the callback allows the delete.
            Assert.True(await engine.RecycleAsync(At("gone.txt")));
            Assert.False(File.Exists(At("gone.txt")));
            // A refused delete throws Win32Exception and leaves the file where it is.
            await Assert.ThrowsAsync<Win32Exception>(() => engine.RecycleAsync(At("keep.txt")));
            Assert.True(File.Exists(At("keep.txt")));

            // A rename refused by the callback reaches the renaming program as IOException, and
            // the source file stays.
            Assert.Throws<IOException>(() => CloudFilter.Rename(At("old.txt"), At("refused.txt")));
            Assert.True(File.Exists(At("old.txt")));
            CloudFilter.Rename(At("old.txt"), At("new.txt"));
            // Waits up to ten seconds and fails if the delay finishes before the completion
            // arrives.
            Assert.Same(renamed.Task, await Task.WhenAny(renamed.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(At("old.txt"), (await renamed.Task).SourceFilePath);
            Assert.Equal(At("new.txt"), (await renamed.Task).FilePath);
            // The identity travels with the renamed file.
            Assert.Equal(Id("old"), engine.GetFileOrFolder(At("new.txt")).FileIdentity);

            // The engine's own move keeps the placeholder and marks it in sync.
            engine.UpdateInSync(At("keep.txt"), false);
            var moved = await engine.MoveAsync(At("keep.txt"), At("moved.txt"));
            Assert.True(moved.IsPlaceholder && moved.InSync == true);
        }
    }
}
