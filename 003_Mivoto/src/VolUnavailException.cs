/*
 * Exception whose message is the localized ErrVolUnavail resource string.
 */
using System;

namespace Mivoto
{
    public class VolUnavailException : ApplicationException
    {
        public VolUnavailException()
            : base(strings.ErrVolUnavail)
        {
        }
    }
}
