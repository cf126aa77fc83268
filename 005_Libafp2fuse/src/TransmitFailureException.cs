/*
 * ApplicationException with the fixed message TransmitFailure that wraps the causing exception.
 */
using System;

namespace Libafp2fuse
{
    public class TransmitFailureException : ApplicationException
    {
        public TransmitFailureException(Exception innerException):base("TransmitFailure", innerException )
        {
        }
    }
}
