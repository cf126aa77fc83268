/*
 * Writes one text field as a multipart part: a Content-Disposition header naming the field, a
 * blank line, then the value and a CRLF, all encoded as UTF-8. The name and value are inserted as
 * given, without quoting or escaping.
 */
using System.IO;
using System.Text;

namespace Libms2.MultipartFormData
{
    public class FormData : IFormWriter
    {
        private string name { get; set; }
        private string value { get; set; }

        public FormData(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public void WriteTo(Stream outputStream)
        {
            var data = Encoding.UTF8.GetBytes(
                        "Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" +
                        value + "\r\n");
            outputStream.Write(data, 0, data.Length);
        }
    }
}
