namespace Libafp2fuse
{
    /// <summary>
    /// AFP command codes as the byte that starts a request; the values are those of
    /// AfpCommandNumbers.
    /// </summary>
    public static class Command
    {
        public const byte FPLoginCont = (byte)AfpCommandNumbers.kFPLoginCont;
        public const byte FPReadExt = (byte)AfpCommandNumbers.kFPReadExt;
        public const byte FPSetFileParms = (byte)AfpCommandNumbers.kFPSetFileParms;
        public const byte FPSetForkParms = (byte)AfpCommandNumbers.kFPSetForkParms;
        public const byte FPByteRangeLockExt = (byte)AfpCommandNumbers.kFPByteRangeLockExt;
    }

    /// <summary>
    /// The pad byte that follows the command code in most requests.
    /// </summary>
    public static class PadByte
    {
        public const byte Zero = 0;
    }
}
