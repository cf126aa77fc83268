/*
 * ApplicationException with no message of its own; its type alone is the signal.
 */
using System;

namespace Mivoto.Exceptions
{
    public class MivotoNotConnectedException : ApplicationException
    {
        public MivotoNotConnectedException()
        {
        }
    }
}
