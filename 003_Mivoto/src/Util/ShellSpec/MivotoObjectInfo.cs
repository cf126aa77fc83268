/*
 * Plain property bag for one Mivoto object: kind flags, id, size and local file path.
 */
namespace Mivoto.Util.ShellSpec
{
    public class MivotoObjectInfo
    {
        public bool IsDir { get; set; }
        public bool IsFile { get; set; }
        public bool IsHome { get; set; }
        public bool IsProject { get; set; }
        public string Id { get; set; }
        public long Size { get; set; }
        public string FilePath { get; set; }
    }
}
