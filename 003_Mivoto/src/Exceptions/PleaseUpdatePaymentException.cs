/*
 * Exception carrying no message or data; its type alone is the signal.
 */
using System;
using Libms2.Enums;

namespace Mivoto.Exceptions
{
    public class PleaseUpdatePaymentException : Exception
    {
        public PleaseUpdatePaymentException()
        {
        }
    }
}
