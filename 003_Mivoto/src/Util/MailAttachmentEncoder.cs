using System.Security.Cryptography;

namespace Mivoto.Util
{
    /// <summary>
    /// The cipher of the encrypted log archives (.zip.aes). The product's key is its hidden data and
    /// is not in this tree: the key and IV here are made afresh, once for each run of the program.
    /// </summary>
    public static class MailAttachmentEncoder
    {
        private static readonly byte[] Key = Random(32);
        private static readonly byte[] IV = Random(16);

        public static SymmetricAlgorithm Codec()
        {
            var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;
            return aes;
        }

        private static byte[] Random(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }
    }
}
