/*
 * Exception for a failed proxy CONNECT; Message joins a fixed Japanese prefix, the status line, a
 * newline and the remaining response text.
 */
using System;

namespace Libafp2fuse.Errors
{
    public class HTTPSConnectionFailureException : Exception
    {
        public string statusLine { get;  set; }
        public string[] statusComponents { get;  set; }
        public string headerAndBody { get;  set; }

        public override string Message =>
                "HTTPS 接続が失敗しました: " + statusLine + "\n" + headerAndBody;
    }
}
