/*
 * Read-only views over JSON for enterprise listings and client application versions. Each property
 * reads its value from the wrapped Js token when it is accessed, so nothing is parsed or cached up
 * front. EnterprisesEntry wraps each object in the "entries" array as an EnterpriseEntry around
 * that same object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Libms2
{
    public class EnterprisesEntry : JsonResponse
    {
        public int TotalCount { get { return System.Convert.ToInt32(Js["total_count"]); } }
        public EnterpriseEntry[] Entries
        {
            get
            {
                var array = new List<EnterpriseEntry>();
                // Each element must be a JSON object or the cast in the loop throws; a new array
                // is built on every read.
                foreach (JObject item in Js["entries"])
                {
                    array.Add(new EnterpriseEntry { Js = item });
                }
                return array.ToArray();
            }
        }
    }
    public class ClientApplicationEntry : JsonResponse
    {
        public Version OsX
        {
            get
            {
                var k = "osx";
                // An absent key gives null; a present value is parsed by System.Version, so
                // "1.2.3" gives major 1, minor 2, build 3, and text that is not a version throws.
                if (Js[k] == null) return null;
                return new Version(Convert.ToString(Js[k]));
            }
        }
        public Version Win
        {
            get
            {
                var k = "win";
                if (Js[k] == null) return null;
                return new Version(Convert.ToString(Js[k]));
            }
        }
    }
    public class EnterpriseEntry : JsonResponse
    {
        /// <summary>
        /// Convert.ToString turns a missing key, read as null, into an empty string; the same holds
        /// for every property below.
        /// </summary>
        public string Id { get { return System.Convert.ToString(Js["id"]); } }
        public string Name { get { return System.Convert.ToString(Js["name"]); } }
        public string Domain { get { return System.Convert.ToString(Js["domain"]); } }
        public string AfpsUrl { get { return System.Convert.ToString(Js["afps_url"]); } }
        public string AuthType { get { return System.Convert.ToString(Js["auth_type"]); } }
        public string AuthAddress { get { return System.Convert.ToString(Js["auth_address"]); } }
        public string StorageType { get { return System.Convert.ToString(Js["storage_type"]); } }
        public string StorageAddress { get { return System.Convert.ToString(Js["storage_address"]); } }
        public string Account { get { return System.Convert.ToString(Js["account"]); } }
    }
}
