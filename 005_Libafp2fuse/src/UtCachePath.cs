/*
 * Derives cache keys: root is an empty MPUt, a volume its volume name, a directory itself.
 */
namespace Libafp2fuse
{
    public class UtCachePath
    {
        public static MPUt Root
        {
            get => new MPUt("");
        }

        public static MPUt FromVol(MPUt Macfp) => new MPUt(Macfp.VolName);

        public static MPUt FromDir(MPUt Macfp) => Macfp;


        public static MPUt FromParentDir(MPUt Macfp) => Macfp?.Parent;
    }
}
