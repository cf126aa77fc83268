/*
 * Exception that carries a deserialized HTTP error body in Json and keeps the original failure as
 * its inner exception.
 */
using System;

namespace Libms2.Exceptions
{
    public class HttpErrorWithJsonException : Exception
    {
      public HttpErrorWithJsonException(object json, Exception innerException) : base(null, innerException)
      {
         Json = json;
      }

      public object Json { get; }
    }
}
