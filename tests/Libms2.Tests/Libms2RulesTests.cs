using System;
using System.IO;
using System.Text;
using Libms2;
using Libms2.MultipartFormData;
using Libms2.Utils;
using Xunit;

namespace Libms2.Tests
{
    public class Libms2RulesTests
    {
        [Fact]
        public void HostsReaderResolvesHostAndAlias()
        {
            // The alias maps "local" to the entry "local.test", so both names reach the same
            // settings; a name that is neither gives null instead of throwing.
            var hosts = HostsReader.FromYaml(
                "aliasnames:\n  local: local.test\n" +
                "local.test:\n  request_protocol: http\n  request_host_auth: 127.0.0.1:8080\n  request_host_api: 127.0.0.1:8080\n  request_client_id: cid\n");
            Assert.Equal("127.0.0.1:8080", hosts.GetHostEnv("local").request_host_api);
            Assert.Equal("cid", hosts.GetHostEnv("local.test").request_client_id);
            Assert.Null(hosts.GetHostEnv("unknown"));
        }

        [Fact]
        public void UrlEncodeKeepsUnreservedAndPercentEncodesUtf8InLowerHex()
        {
            // Letters, digits and "-_.~" pass through unchanged. The space, "/" and each of the
            // three UTF-8 bytes of "あ" become %XX escapes with lowercase hex.
            Assert.Equal("aZ09-_.~%20%2f%e3%81%82", Utenc.UrlEncode("aZ09-_.~ /あ"));
        }

        [Fact]
        public void BuilderWritesPartsBetweenBoundaries()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            try
            {
                var ms = new MemoryStream();
                // The null part is skipped, so no boundary is written for it. The bytes are read
                // back as latin1 so that bytes 1, 2, 3 map one to one onto characters.
                new Builder().Add(new FormData("k", "v")).Add(null).Add(new FormDataFromFile("f", "a.bin", null, file)).WriteTo(ms, "BND");
                Assert.Equal(
                    "--BND\r\nContent-Disposition: form-data; name=\"k\"\r\n\r\nv\r\n" +
                    "--BND\r\nContent-Disposition: form-data; name=\"f\"; filename=\"a.bin\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n\u0001\u0002\u0003\r\n" +
                    "--BND--\r\n", Encoding.GetEncoding("latin1").GetString(ms.ToArray()));
            }
            finally { File.Delete(file); }
        }
    }
}
