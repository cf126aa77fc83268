/*
 * Writes a file as a multipart part: headers naming the field, the file name and the content type,
 * then the raw file bytes and a closing CRLF. The file is opened only when WriteTo runs, so it
 * must exist at that point rather than at construction.
 */
using System.IO;
using System.Text;

namespace Libms2.MultipartFormData
{
    public class FormDataFromFile : IFormWriter
    {
        private string fp { get; set; }    // file path
        private string name { get; set; }
        private string mime { get; set; }
        private string filename { get; set; }

        public FormDataFromFile(string name, string filename, string mime, string fp)
        {
            this.name = name;
            this.filename = filename;
            // A null mime falls back to the generic binary type application/octet-stream.
            this.mime = mime ?? "application/octet-stream";
            this.fp = fp;
        }

        public void WriteTo(Stream outputStream)
        {
            using (var fileStream = File.OpenRead(fp))
            {
                StreamUtility.WriteStr(
                   outputStream,
                   "Content-Disposition: form-data; name=\"" + name +
                   "\"; filename=\"" + filename + "\"\r\n" +
                   "Content-Type: " + mime + "\r\n" +
                   "Content-Transfer-Encoding: binary\r\n" +
                   "\r\n", Encoding.UTF8);

                // Copies in 4000-byte chunks until Read returns 0, so a 9000-byte file goes out as
                // 4000, 4000 and 1000 bytes.
                var buff = new byte[4000];
                while (true)
                {
                    var len = fileStream.Read(buff, 0, buff.Length);
                    if (len < 1)
                    {
                        break;
                    }
                    outputStream.Write(buff, 0, len);
                }

                // This CRLF ends the part, so the boundary Builder writes next starts on its own
                // line.
                StreamUtility.WriteStr(outputStream, "\r\n", Encoding.ASCII);
            }
        }
    }
}
