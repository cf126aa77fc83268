/*
 * Exception type derived from ApplicationException that carries a message and an inner cause.
 */
using System;

namespace Libms2
{
    public class AuthUnexpectedException : ApplicationException
    {
        /// <summary>
        /// Passes the message and the wrapped exception unchanged to the base constructor.
        /// </summary>
        public AuthUnexpectedException(string s, Exception inner) : base(s, inner)
        {
            
        }
    }
}
