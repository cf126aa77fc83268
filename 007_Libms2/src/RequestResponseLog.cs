/*
 * Argument to a requestResponseLog callback, holding the request, the response, their streams and
 * any WebException as public fields.
 */
using System.IO;
using System.Net;

namespace Libms2
{
    public class RequestResponseLog{
        public HttpWebRequest request;
        public Stream requestStream;
        public HttpWebResponse response;
        public Stream responseStream;
        public WebException ex;
    }
}
