/*
 * Argument to a responseDecoder callback: the request objects, the response and its stream, the
 * requested result type, and a settable result slot.
 */
using System;
using System.IO;
using System.Net;

namespace Libms2
{
    public class ResponseDecoderInfo
    {
        public BaseRequest baseRequest { get; set; }
        public HttpWebRequest request { get; set; }
        public HttpWebResponse response { get; set; }
        public Stream responseStream { get; set; }
        public Type resultRequestedType { get; set; }
        public object result { get; set; }
    }
}
