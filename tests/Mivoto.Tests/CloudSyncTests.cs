using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using LibSync;
using LibSync.Helpers;
using LiteDB;
using Microsoft.Win32;
using Mivoto.Properties;
using Mivoto.Usecases;
using Mivoto.Usecases.CloudSync;
using Mivoto.Util.CloudSync;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.CloudSync3;
using Mivoto.Util.MivotoSync;
using Xunit;

namespace Mivoto.Tests
{
    /// <summary>
    /// Cloud sync (MivotoSync) jobs on a temporary sync root, on the Cloud Files stand-in.
    /// </summary>
    public class CloudSyncTests : IDisposable
    {
        private const string Tenant = "localhost:alice";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mivoto-sync-" + Guid.NewGuid().ToString("N"));

        public CloudSyncTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task UnlinkingRemovesTheRootsPlaceholdersAndRegistrationAndClearsTheSettings()
        {
            // A tenant's sync root as SyncEngine3 activates it: its config, its Explorer folder and
            // its registration, with a folder and a file placeholder, and a file of the user's own.
            var db = new LiteDatabase(new MemoryStream());
            db.Mapper.Entity<MivotoSyncConfig>().Id(x => x.Tenant, false);
            var configs = db.GetCollection<MivotoSyncConfig>();
            var clsid = Guid.NewGuid();
            configs.Insert(new MivotoSyncConfig { Tenant = Tenant, SyncRootDir = _dir, RelativeRootDir = "MivotoSync", NamespaceCLSID = clsid });
            var root = Path.Combine(_dir, "MivotoSync");
            Directory.CreateDirectory(root);
            new CloudShellIntegration(clsid, "Mivoto", root, "Mivoto.exe", true, 66U, FileAttributes.ReadOnly | FileAttributes.Directory, 40U, 0xF080004D, 1U, true, false).Dispose();
            var identity = new FileIdentityConverterUsecase();
            var engine2 = await new CloudEngine1().RegisterAsync(Guid.NewGuid(), root, "MivotoSync_3_2", "1.0", false, true, false);
            using (var engine3 = await engine2.ConnectAsync(new CloudCallback()))
            {
                engine3.CreateNotInSyncFolderPlaceholder(Path.Combine(root, "docs"),
                    identity.Serialize(new FileIdentity { Id = "f1", IsFolder = true, Constraint = FileConstraint.EditorOrGreater }), DateTime.UtcNow, true);
                engine3.CreateInSyncFilePlaceholder(Path.Combine(root, "docs", "a.txt"),
                    identity.Serialize(new FileIdentity { Id = "a1", Size = 3, Constraint = FileConstraint.CanAll }), 3, DateTime.UtcNow);
            }
            Directory.CreateDirectory(Path.Combine(root, "mine"));
            File.WriteAllText(Path.Combine(root, "mine", "keep.txt"), "local");
            Settings.Default.UseMivotoSync = true;
            Settings.Default.LastSyncUserHash = "hash";

            new UnlinkMivotoSyncUsecase(
                new ManageMivotoSyncConfigUsecase(configs, new ManualUnregister(), new ManageMivotoSyncRootFolderUsecase()),
                new RemoveTenantContentsUsecase(new Lazy<IDeleteTenantSyncData>(() => new DummyDeleteTenantSyncData()), new ComparePathUsecase()))
                .Unlink();

            Assert.Equal(0, configs.Count());
            // Placeholders go with the folders they empty; what the user has locally stays.
            Assert.False(Directory.Exists(Path.Combine(root, "docs")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(root, "mine", "keep.txt")));
            await Assert.ThrowsAsync<Win32Exception>(() => engine2.UnregisterAsync());
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\CLSID\" + clsid.ToString("B")))
                Assert.Null(key);
            Assert.False(Settings.Default.UseMivotoSync);
            Assert.Null(Settings.Default.LastSyncUserHash);
        }
    }
}
