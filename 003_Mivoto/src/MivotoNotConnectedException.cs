/*
 * Parameterless exception that adds no message or data to ApplicationException.
 */
using System;

namespace Mivoto
{
    public class MivotoNotConnectedException : ApplicationException
    {
        public MivotoNotConnectedException() : base()
        {
        }
    }
}
