using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mivoto.Usecases;
using Libms2.Models;
using Libms2.Utils;

namespace Mivoto.Repositories
{
    /// <summary>
    /// The hosts data: the file hosts.yml in the hosts data folder (beside Mivoto.exe), decrypted
    /// and read as YAML into the service environments by domain.
    /// </summary>
    public class ProvideHostDataRepository
    {
        public const string FileName = "hosts.yml";

        private readonly CreateHostDecryptorUsecase createHostDecryptor;
        private readonly GetHostDataDirUsecase getHostDataDir;

        public ProvideHostDataRepository(CreateHostDecryptorUsecase createHostDecryptor, GetHostDataDirUsecase getHostDataDir)
        {
            this.createHostDecryptor = createHostDecryptor;
            this.getHostDataDir = getHostDataDir;
        }

        public HostsModel GetHosts()
        {
            using (var file = File.OpenRead(Path.Combine(getHostDataDir(), FileName)))
            using (var decrypted = new CryptoStream(file, createHostDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(decrypted, Encoding.UTF8))
                return HostsReader.FromYaml(reader.ReadToEnd());
        }
    }
}
