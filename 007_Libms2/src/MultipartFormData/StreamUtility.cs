/*
 * Encodes a string with the given encoding and writes every resulting byte to the stream.
 */
using System.IO;
using System.Text;

namespace Libms2.MultipartFormData
{
   class StreamUtility
   {
      internal static void WriteStr(Stream outputStream, string body, Encoding encoding)
      {
         byte[] bytes = encoding.GetBytes(body);
         outputStream.Write(bytes, 0, bytes.Length);
      }
   }
}
