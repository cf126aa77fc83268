/*
 * Contract for writing a form part's bytes into a given output stream.
 */
using System.IO;

namespace Libms2.MultipartFormData
{
    public interface IFormWriter
    {
        void WriteTo(Stream outputStream);
    }
}
