/*
 * Passed to a request encoder: the BaseRequest and the HttpWebRequest built for it.
 */
using System.Net;

namespace Libms2
{
    public class RequestEncoderInfo
    {
        public BaseRequest baseRequest { get; set; }
        public HttpWebRequest request { get; set; }
    }
}
