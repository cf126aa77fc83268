using System;

namespace Mivoto
{
    /// <summary>
    /// Stores the digest the service gave this device for the signed-in account (DigestRegistry)
    /// and sends it from then on.
    /// </summary>
    public class DigestRegistryAccessor
    {
        public DigestRegistryAccessor(Action<string> setter)
        {
            Setter = setter;
        }

        public Action<string> Setter { get; }
    }
}
