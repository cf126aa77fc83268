namespace Libafp2fuse
{
    /// <summary>
    /// Parses the FPOpenFork reply: the bitmap, the fork reference and the file's parameters.
    /// </summary>
    public class OpenForkPack
    {
        public ushort Bitmap;
        public ushort Fork;
        public FileParameters Parms;

        public OpenForkPack(BER br)
        {
            Bitmap = br.ReadUInt16();
            Fork = br.ReadUInt16();
            Parms = new FileParameters(br, true, Bitmap);
        }
    }

    /// <summary>
    /// The FPOpenVol reply has the layout of the FPGetVolParms reply.
    /// </summary>
    public class OpenVolPack : GetVolParmsPack
    {
        public OpenVolPack(BER br) : base(br)
        {
        }
    }
}
