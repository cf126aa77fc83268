/*
 * Path-name encoding codes 1 to 3: short, long and UTF-8 names.
 */
namespace Libafp2fuse
{
    public enum AfpPathType
    {
        kFPShortName = 1,
        kFPLongName = 2,
        kFPUTF8Name = 3
    }
}
