/*
 * Three exception types without messages, named for HTTP 403, 404 and 401, so callers can catch
 * each status by its type.
 */
using System;

namespace Mivoto.Exceptions
{
    public class HttpForbiddenException : Exception
    {
        public HttpForbiddenException()
        {
        }
    }

    public class HttpNotFoundException : Exception
    {
        public HttpNotFoundException()
        {
        }
    }

    public class HttpUnauthorizedException : Exception
    {
        public HttpUnauthorizedException()
        {
        }
    }
}
