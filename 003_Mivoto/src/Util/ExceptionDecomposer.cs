using System;
using System.Linq;
using System.Reflection;
using Libms2.Attributes;
using Libms2.Exceptions;
using Libms2.Models;

namespace Mivoto.Util
{
    /// <summary>
    /// Turns the error of a web API call into the Libms2 exception that stands for the service's
    /// error code (its MivotoErrorCode attribute), so callers can tell errors apart by type.
    /// </summary>
    public static class ExceptionDecomposer
    {
        /// <summary>
        /// Unwraps an AggregateException; an HttpErrorWithJsonException whose ErrorModel code has
        /// an exception type becomes a new one of that type (the one named *Exception where two
        /// share a code). Anything else comes back as it is.
        /// </summary>
        public static Exception TryDecompose(Exception error)
        {
            while (error is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                error = aggregate.InnerException;
            var code = ((error as HttpErrorWithJsonException)?.Json as ErrorModel)?.code;
            if (code == null)
                return error;
            var type = typeof(HttpErrorWithJsonException).Assembly.GetTypes()
                .Where(t => typeof(Exception).IsAssignableFrom(t) && t.GetCustomAttribute<MivotoErrorCodeAttribute>()?.Code == code)
                .OrderBy(t => t.Name.EndsWith("Exception") ? 0 : 1)
                .FirstOrDefault();
            return type == null ? error : (Exception)Activator.CreateInstance(type);
        }
    }
}
