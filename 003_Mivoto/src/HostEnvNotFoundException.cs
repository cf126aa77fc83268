using System;

namespace Mivoto
{
    public class HostEnvNotFoundException : ApplicationException
    {
        /// <summary>
        /// The message comes from the localized string resources.
        /// </summary>
        public HostEnvNotFoundException()
            : base(Mivoto.strings.HostEnvNotFound)
        {

        }
    }
}
