/*
 * Assembles a multipart/form-data body from an ordered list of part writers. Add skips null
 * writers and returns the builder for chaining. WriteTo writes an opening boundary line before
 * each part and a closing boundary after the last one. Each part writes its own headers, blank
 * line, content and trailing CRLF.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Libms2.MultipartFormData
{
    public class Builder
    {
        public Builder Add(IFormWriter writer)
        {
            if (writer != null)
            {
                FormWriters.Add(writer);
            }
            return this;
        }

        public void WriteTo(Stream outputStream, string boundary)
        {
            Encoding encInMime = Encoding.GetEncoding("latin1");  // = from https://www.w3.org/TR/html401/interact/forms.html#successful-controls
            string bodyStart = "--" + boundary + "\r\n";
            string bodyEnd = "--" + boundary + "--\r\n";

            for (int i = 0; i < FormWriters.Count; i++)
            {
                StreamUtility.WriteStr(outputStream, bodyStart, encInMime);
                FormWriters[i].WriteTo(outputStream);
            }
            StreamUtility.WriteStr(outputStream, bodyEnd, encInMime);
        }

        public List<IFormWriter> FormWriters = new List<IFormWriter>();
    }
}
