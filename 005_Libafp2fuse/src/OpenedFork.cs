/*
 * Holds the state of one opened fork: its file entry, fork and volume ids, parameters, access and
 * deny flags, and data length. The constructor sets only fe, ForkId, VolId and Parms.
 */
namespace Libafp2fuse
{
    public class OpenedFork
    {
        public OpenedFork(FileEnt fe, ushort ForkId, ushort VolId, FileParameters Parms)
        {
            this.fe = fe;
            this.ForkId = ForkId;
            this.Parms = Parms;
            this.VolId = VolId;
        }

        public FileEnt fe { get; set; }
        public ushort ForkId { get;set; }
        public FileParameters Parms { get; set; }
        public bool Append { get; set; }
        /// <summary>
        /// A ForkId of ushort.MaxValue marks the fork as not opened.
        /// </summary>
        public bool IsOpened => (ForkId != ushort.MaxValue);

        public ushort VolId { get; set; }

        public bool DOC { get; set; }


        public MPUt Macfp { get; set; }


        public bool Read { get; set; }

        public bool Write { get; set; }

        public bool DenyRead { get; set; }

        public bool DenyWrite { get; set; }

        public long DatLen { get; set; }

        // used during creation (FPCreateFile) operation
        public bool? CreatedNew { get; set; }
    }
}
