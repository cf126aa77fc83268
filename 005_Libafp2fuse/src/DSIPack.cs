using System;
using System.IO;
using Libafp2fuse.Util;

namespace Libafp2fuse
{
    /// <summary>
    /// One DSI message as it came off the wire: the 16-byte header (flags, command, request ID,
    /// error code or data offset, total data length, reserved) and the payload after it.
    /// </summary>
    public class DSIPack
    {
        public byte Flags;
        public byte Command;
        public ushort RequestID;
        /// <summary>
        /// Signed: a reply carries 0 or an AFP error such as -5001 here.
        /// </summary>
        public int ErrorCode;
        public byte[] Payload;

        /// <summary>
        /// Flags 1 marks a reply; 0 is a request (from the server: tickle, attention, close).
        /// </summary>
        public bool IsResponse => Flags == 1;

        public DSIPack(Stream si)
        {
            var br = new BER(new MemoryStream(StreamUt.ReadExactly(si, 16), false));
            Flags = br.ReadByte();
            Command = br.ReadByte();
            RequestID = br.ReadUInt16();
            ErrorCode = br.ReadInt32();
            var totalDataLength = br.ReadUInt32();
            Payload = StreamUt.ReadExactly(si, Convert.ToInt32(totalDataLength));
        }
    }

    /// <summary>
    /// An AFP call the server answered with an error code that the caller does not handle.
    /// </summary>
    public class DSIException : Exception
    {
        public int ErrorCode { get; }
        public DSIPack Pack { get; }

        public DSIException(int errorCode, DSIPack pack) : base("AFP error " + errorCode)
        {
            ErrorCode = errorCode;
            Pack = pack;
        }
    }
}
