/*
 * Argument to a requestInfoObserver callback: the BaseRequest, its HttpWebRequest, and a copy of
 * the request stream.
 */
using System.Net;
using System.IO;

namespace Libms2
{
    public class RequestInfoObserver
    {
        public BaseRequest baseRequest { get; set; }
        public HttpWebRequest request { get; set; }
        public System.IO.Stream copyOfRequestStream { get; set; }
    }
}
