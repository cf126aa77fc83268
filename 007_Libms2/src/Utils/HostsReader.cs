/*
 * Parses a hosts YAML document into HostsModel in two passes: an untyped read, a rewrite into a
 * fixed shape, and a typed read.
 */
using Libms2.Models;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Serialization;

namespace Libms2.Utils
{
    public class HostsReader
    {
        public static HostsModel FromYaml(string yamlBody)
        {
            // deserializerはaliasのリプレースをサポートしていないので剥がす。とりあえずこれに関してはバイパス。
            var o = new Deserializer().Deserialize(new System.IO.StringReader(yamlBody));
            var s = new System.IO.StringWriter();
            // Rebuilds the document under two keys: aliasnames as it was, and hostEnvs holding
            // every other top-level entry keyed by its string form, with a null key becoming "".
            // The root must be a mapping or the cast throws, and two keys with the same string
            // form make ToDictionary throw.
            new Serializer().Serialize(s, new
            {
                aliasnames = ((System.Collections.IDictionary)o)["aliasnames"],
                hostEnvs = ((System.Collections.IDictionary)o).OfType<object>().Cast<System.Collections.Generic.KeyValuePair<object, object>>().Where(entry => (entry.Key?.ToString() ?? "") != "aliasnames").ToDictionary(entry => entry.Key?.ToString() ?? "", entry => entry.Value),
            });
            
            // The second pass reads the rewritten YAML into the typed model.
            return new Deserializer().Deserialize<HostsModel>(new System.IO.StringReader(s.ToString()));
        }
    }
}
