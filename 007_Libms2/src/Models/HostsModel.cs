/*
 * Resolves host environment settings by name. aliasnames maps short aliases to full names, and
 * hostEnvs maps full names to connection settings. A lookup checks the aliases first and then
 * accepts a name that is already a key in hostEnvs.
 */
using System.Collections.Generic;

namespace Libms2.Models
{
    public class HostEnvironment
    {
       public string server_type { get; set; }
       public string request_protocol { get; set; }
       public string request_host_base { get; set; }
       public string request_host_auth { get; set; }
       public string request_host_api { get; set; }
       public string request_client_id { get; set; }
       public string request_client_secret { get; set; }
       public string stone_host_port { get; set; }
       public string stone_sport { get; set; }
       public bool? debugging_allow_invalid_ssl_certificate { get; set; }
    }
    public class HostsModel
    {
       // alias
       public Dictionary<string, string> aliasnames { get; set; } = new Dictionary<string, string>();
       public Dictionary<string, HostEnvironment> hostEnvs { get; set; } = new Dictionary<string, HostEnvironment>();

       public string ToLongName(string aliasOrHost)
       {
          // An alias wins over a host key of the same name, and its target is returned even if
          // hostEnvs has no entry for it; a null argument throws from Dictionary.
          if (aliasnames.TryGetValue(aliasOrHost, out var v))
          {
             return v;
          }
          if (hostEnvs.ContainsKey(aliasOrHost))
          {
             return aliasOrHost;
          }
          return null;
       }
       public HostEnvironment GetHostEnv(string aliasOrHost)
       {
          // The empty-string fallback avoids a null key, which Dictionary rejects; an unresolved
          // name gives null unless hostEnvs has an empty-string key.
          hostEnvs.TryGetValue(ToLongName(aliasOrHost) ?? "", out var hostEnvironment);
          return hostEnvironment;
       }
    }
}
