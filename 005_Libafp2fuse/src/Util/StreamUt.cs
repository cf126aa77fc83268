using System.IO;

namespace Libafp2fuse.Util
{
    public static class StreamUt
    {
        /// <summary>
        /// Reads exactly count bytes. A stream that ends first throws EndOfStreamException, so a
        /// closed link shows up as an IOException.
        /// </summary>
        public static byte[] ReadExactly(Stream si, int count)
        {
            var buf = new byte[count];
            for (int got = 0; got < count;)
            {
                var n = si.Read(buf, got, count - got);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                got += n;
            }
            return buf;
        }
    }
}
