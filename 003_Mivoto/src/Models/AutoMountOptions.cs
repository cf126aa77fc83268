using System.Collections.Generic;

namespace Mivoto.Models
{
    /// <summary>
    /// The auto-connect options of every project, per service host and mount key
    /// (MivotoMount.MountKey); kept as JSON in PSt under "AutoMountOptions".
    /// </summary>
    public class AutoMountOptions
    {
        public Dictionary<string, Dictionary<string, AutoMountOption>> Hosts { get; set; } = new Dictionary<string, Dictionary<string, AutoMountOption>>();

        /// <summary>
        /// The stored option, made and kept on first use, so that what the caller changes on it is
        /// saved with the rest.
        /// </summary>
        public AutoMountOption this[string host, string mountKey]
        {
            get
            {
                if (!Hosts.TryGetValue(host, out var options))
                    Hosts[host] = options = new Dictionary<string, AutoMountOption>();
                if (!options.TryGetValue(mountKey, out var option))
                    options[mountKey] = option = new AutoMountOption();
                return option;
            }
        }
    }
}
