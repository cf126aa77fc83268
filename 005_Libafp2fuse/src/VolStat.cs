/*
 * Holds a volume's free and total byte counts as unsigned values.
 */
namespace Libafp2fuse
{
    public class VolStat
    {
        public ulong BytesFree { get; set; }
        public ulong BytesTotal { get; set; }
    }
}
