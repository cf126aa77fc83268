/*
 * Models a tree of entries (a root, volumes, directories and files), each of which can carry an
 * MPUt path in Macfp. The base Ent1 reports Exists as false, and each subclass overrides it to
 * true. Root, volume and directory entries get their CachePath from UtCachePath, while file
 * entries have none.
 */
namespace Libafp2fuse
{
    public class Ent1
    {
        public virtual bool Exists => false;
        public virtual MPUt Macfp { get; set; }
    }

    public class RootEnt : Ent1, IContainerEnt, ICachePathProvider
    {
        public override bool Exists => true;

        public MPUt CachePath => UtCachePath.Root;
    }

    public class VolEnt : Ent1, IContainerEnt, ICachePathProvider
    {
        public VolumeParameters Parms { get; set; }
        public string Name
        {
            get => Macfp?.VolName;
            // Setting Name replaces Macfp with a new MPUt built from the name. Reading it returns
            // that MPUt's VolName, or null when Macfp is unset.
            set => Macfp = new MPUt(value);
        }

        public VolEnt WithName(string Name)
        {
            this.Name = Name;
            return this;
        }

        public VolEnt WithParms(VolumeParameters Parms)
        {
            this.Parms = Parms;
            return this;
        }

        public override bool Exists => true;

        public MPUt CachePath => UtCachePath.FromVol(Macfp);

        public override string ToString()
        {
            return Name;
        }
    }

    public class FSEnt : Ent1
    {
        public FileParameters Parms { get; set; }

        public FSEnt WithParms(FileParameters Parms)
        {
            this.Parms = Parms;
            return this;
        }

        public FSEnt WithMacfp(MPUt Macfp)
        {
            this.Macfp = Macfp;
            return this;
        }

        public override bool Exists => true;

        private const ushort kFPInvisibleBit = 0x01;

        public bool InvisibleBit
        {
            get
            {
                // This is true only when Parms and its Attributes are both present and bit 0x01 is
                // set. For example, Attributes 0x03 gives true and 0x02 gives false.
                if (Parms != null && Parms.Attributes.HasValue && (Parms.Attributes.Value & kFPInvisibleBit) != 0)
                    return true;

                return false;
            }
        }
    }

    public class DirEnt : FSEnt, IContainerEnt, ICachePathProvider
    {
        public override string ToString()
        {
            return "Dir: " + Macfp?.ToString();
        }

        public MPUt CachePath
        {
            get => UtCachePath.FromDir(Macfp);
        }
    }

    public class FileEnt : FSEnt
    {
        public override string ToString()
        {
            return "File: " + Macfp?.ToString();
        }
    }
}
