/*
 * Turns a FileIdentity into bytes and back. Serialize writes it as BSON through a gzip stream into
 * memory, and Deserialize reads the same layers in reverse, so it expects bytes in that
 * gzip-over-BSON form.
 */
using Mivoto.Util.CloudSync3;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.IO;
using System.IO.Compression;

namespace Mivoto.Usecases.CloudSync
{
    /// <summary>
    /// ファイル・フォルダを識別するオブジェクトの変換
    /// </summary>
    public class FileIdentityConverterUsecase
    {
        private readonly JsonSerializer _jsonSerializer = new JsonSerializer();

        /// <summary>
        /// オブジェクトをバイナリー化する
        /// </summary>
        public byte[] Serialize(FileIdentity fileIdentity)
        {
            using (var ms = new MemoryStream())
            {
                using (var zs = new GZipStream(ms, CompressionLevel.Fastest))
                {
                    using (var writer = new BsonDataWriter(zs))
                    {
                        _jsonSerializer.Serialize(writer, fileIdentity);
                    }
                }
                // ToArray runs only after the gzip and BSON writers are disposed, so the
                // compressed data is complete; a MemoryStream still allows ToArray after it is
                // closed.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// バイナリーからオブジェクトを取り出す
        /// </summary>
        public FileIdentity Deserialize(byte[] buffer)
        {
            using (var ms = new MemoryStream(buffer, false))
            {
                using (var zs = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (var reader = new BsonDataReader(zs))
                    {
                        return _jsonSerializer.Deserialize<FileIdentity>(reader);
                    }
                }
            }
        }
    }
}
