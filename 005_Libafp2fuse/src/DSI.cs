/*
 * Builds the byte form of DSI requests. Each request class writes a 16-byte header through BEW: a
 * zero flags byte, a command byte, the caller's request ID, a data offset, a total data length and
 * a reserved zero word. Header-only requests leave both length fields zero. DSICommand appends its
 * payload to the header in one array. DSIWrite returns the header and the payload as two segments,
 * which DSIAggUt can join into one array.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Libafp2fuse
{
    public class DSIAggUt
    {
        /// <summary>
        /// Copies the segments into one new array in list order, honouring each segment's offset
        /// and count; an empty list gives an empty array.
        /// </summary>
        public static byte[] ToArray(IList<ArraySegment<byte>> al)
        {
            MemoryStream ms = new MemoryStream();
            foreach (var e in al)
                ms.Write(e.Array, e.Offset, e.Count);
            return ms.ToArray();
        }
    }

    public class DSIGetStatus : IDSI
    {
        /// <summary>
        /// Returns the 16-byte header alone (1 flags + 1 command + 2 request ID + three 4-byte
        /// words), with command byte 3 marking this request.
        /// </summary>
        public byte[] ToArray(UInt16 RequestID)
        {
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)3);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)0);            //DataOffset
            bw.Write((UInt32)0);            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            return os.ToArray();
        }

        public override string ToString()
        {
            return "GetStatus";
        }
    }

    public class DSIWrite : IDSI, IDSIAgg
    {
        /// <summary>
        /// Must be set, through WithRequestPayload or directly, before ToArray is called; a null
        /// payload throws NullReferenceException there.
        /// </summary>
        public IFPWrite RequestPayload;

        /// <summary>
        /// Returns this same instance, so the payload can be set in the expression that creates the
        /// request.
        /// </summary>
        public DSIWrite WithRequestPayload(IFPWrite RequestPayload)
        {
            this.RequestPayload = RequestPayload;
            return this;
        }

        /// <summary>
        /// Serves callers that need a single array by joining the two segments built by the public
        /// ToArray.
        /// </summary>
        byte[] IDSI.ToArray(UInt16 RequestID)
        {
            return DSIAggUt.ToArray(ToArray(RequestID));
        }

        /// <summary>
        /// Asks the payload for its bytes and for an out value that becomes the DataOffset field.
        /// TotalDataLength counts only the payload, not the 16-byte header. Header and payload are
        /// returned as separate segments, so the payload array is wrapped rather than copied into
        /// the header buffer.
        /// </summary>
        public IList<ArraySegment<byte>> ToArray(UInt16 RequestID)
        {
            UInt32 eof;
            byte[] commandPayload = RequestPayload.ToArray(out eof);
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)6);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)eof);            //DataOffset
            bw.Write(Convert.ToUInt32(commandPayload.Length));            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            return new ArraySegment<byte>[]{
                new ArraySegment<byte> (os.ToArray()),
                new ArraySegment<byte> (commandPayload)
            };
        }

        public override string ToString()
        {
            return "Write";
        }
    }

    public class DSIOpenSession : IDSI
    {
        public byte[] ToArray(UInt16 RequestID)
        {
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)4);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)0);            //DataOffset
            bw.Write((UInt32)0);            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            return os.ToArray();
        }

        public override string ToString()
        {
            return "OpenSession";
        }
    }

    public class DSICommand : IDSI
    {
        public IFP RequestPayload;

        public DSICommand WithRequestPayload(IFP RequestPayload)
        {
            this.RequestPayload = RequestPayload;
            return this;
        }

        /// <summary>
        /// Unlike DSIWrite, this appends the payload to the header in one array: a 10-byte payload
        /// gives a 26-byte result with TotalDataLength 10 and DataOffset 0.
        /// </summary>
        public byte[] ToArray(UInt16 RequestID)
        {
            byte[] commandPayload = RequestPayload.ToArray();
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)2);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)0);            //DataOffset
            bw.Write(Convert.ToUInt32(commandPayload.Length));            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            bw.Write(commandPayload);
            return os.ToArray();
        }

        public override string ToString()
        {
            // A null payload shows as "Command()" because null concatenates as an empty string.
            return "Command(" + RequestPayload?.ToString() + ")";
        }
    }

    public class DSICloseSession : IDSI
    {
        public byte[] ToArray(UInt16 RequestID)
        {
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)1);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)0);            //DataOffset
            bw.Write((UInt32)0);            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            return os.ToArray();
        }

        public override string ToString()
        {
            return "CloseSession";
        }
    }

    public class DSITickle : IDSI
    {
        public byte[] ToArray(UInt16 RequestID)
        {
            MemoryStream os = new MemoryStream();
            BEW bw = new BEW(os);
            //DSI
            bw.Write((Byte)0);              //Flags
            //Command
            bw.Write((Byte)5);
            bw.Write((UInt16)RequestID);
            bw.Write((UInt32)0);            //DataOffset
            bw.Write((UInt32)0);            //TotalDataLength
            bw.Write((UInt32)0);            //Reserved
            return os.ToArray();
        }

        public override string ToString()
        {
            return "Tickle";
        }
    }
}
