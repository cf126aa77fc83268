using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Mivoto.Usecases
{
    /// <summary>
    /// ファイルの SHA-1 を得る
    /// </summary>
    public class GetSha1Usecase
    {
        /// <summary>
        /// The hash in lower-case hex, as the server gives it (ISha1HashLowerTextApi).
        /// </summary>
        public Task<string> GetSha1HashAsync(string filePath)
        {
            return Task.Run(() =>
            {
                using (var sha1 = SHA1.Create())
                using (var file = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(sha1.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
                }
            });
        }
    }
}
