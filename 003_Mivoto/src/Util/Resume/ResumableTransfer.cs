/*
 * Reads the byte span out of a Content-Range value, builds a Json.NET contract resolver that makes
 * chosen types through registered factory delegates, and keeps a serializable map from requested
 * directories to the names actually used. A directory already on disk gets a name from
 * NameToNotOverwrite.AttachUniqueTimestamp instead. The map remembers each answer, so asking again
 * about the same directory returns the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text.RegularExpressions;

namespace Mivoto.Util.Resume
{
    public class ContentRangeParser
    {
        public ContentRangeParser(string text)
        {
            // Only the start of the text has to match, so for "bytes 100-199/1000" From is 100 and
            // To is 199, and the total after the slash is ignored. Null counts as empty, which
            // leaves Valid false with From and To at 0.
            var m = Regex.Match(text ?? string.Empty, @"^bytes\s+(?<from>\d+)-(?<to>\d+)");
            if (m.Success)
            {
                Valid = true;
                From = long.Parse(m.Groups["from"].Value);
                To = long.Parse(m.Groups["to"].Value);
            }
        }

        public bool Valid { get; }
        public long From { get; }
        public long To { get; }
    }

    class CustomContractResolver : DefaultContractResolver
    {
        private class CreatorOverride
        {
            internal Type type;
            internal Func<object> creator;
        }

        private readonly List<CreatorOverride> _creatorOverrideList = new List<CreatorOverride>();
        /// <summary>
        /// Returns this resolver so that several registrations can be chained.
        /// </summary>
        public CustomContractResolver WithObjectCreator<T>(Func<T> creator)
        {
            _creatorOverrideList.Add(new CreatorOverride()
            {
                type = typeof(T),
                creator = () => creator()
            });
            return this;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            // The loop does not stop at the first match, so if a type is registered twice the
            // later creator wins.
            foreach (var creatorOverride in _creatorOverrideList)
            {
                if (objectType == creatorOverride.type)
                {
                    // The arguments Json.NET passes to the creator are ignored.
                    contract.OverrideCreator = args => creatorOverride.creator();
                }
            }
            return contract;
        }
    }


    [Serializable]
    public sealed class DirNotToOverwrite
    {
        /// <summary>
        /// Map from 'root' to 'the root or a substitutional dir'
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> MappedDirs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Maps the specified raw dir to the consistent unique dir,
        /// may renames the specified dir,
        /// will not renames underneath dirs.
        /// </summary>
        /// <returns>The consistent unique dir.</returns>
        public string GetConsistentUnique(string dir)
        {
            string g;
            // An earlier answer is reused even if the disk has changed since.
            if (!MappedDirs.TryGetValue(dir, out g))
            {
                if (Directory.Exists(dir) || File.Exists(dir))
                    g = NameToNotOverwrite.AttachUniqueTimestamp(dir);
                else
                    g = dir;

                // The mapping is stored in both cases, so a directory that did not exist maps to
                // itself. Keys use the dictionary's default ordinal, case-sensitive comparison, so
                // "C:\a" and "c:\A" are separate entries.
                MappedDirs[dir] = g;
            }

            return g;
        }
    }
}
