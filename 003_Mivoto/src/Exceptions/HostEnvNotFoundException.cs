/*
 * ApplicationException whose message is the HostEnvNotFound resource string.
 */
using System;

namespace Mivoto.Exceptions
{
    public class HostEnvNotFoundException : ApplicationException
    {
        public HostEnvNotFoundException() : base(strings.HostEnvNotFound)
        {
        }
    }
}
