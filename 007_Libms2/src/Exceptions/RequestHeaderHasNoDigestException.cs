using System;
using Libms2.Attributes;
using Libms2.Models;

namespace Libms2.Exceptions
{
   /// <summary>
   /// MivotoErrorCode ties this exception to the server error code.
   /// </summary>
   [MivotoErrorCode(Code = "request_header_has_no_digest")]
    public class RequestHeaderHasNoDigestException : Exception
    {
    }
}
