/*
 * A request by id, and a response whose Entry exposes the "path" and "type" fields of the
 * response's own JSON.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Libms2
{
    public class GetStormPathRequest
    {
        public string Id { get; set; }
    }
    public class GetStormPathResponse : JsonResponse2
    {
        public StormPathEntry Entry
        {
            // Wraps this response's Js in a new StormPathEntry on each read; no clone is made.
            get { return new StormPathEntry { Js = this.Js }; }
        }
    }
    public class StormPathEntry : JsonResponse2
    {
        public string path { get { return Convert.ToString(Js["path"]); } }
        public string type { get { return Convert.ToString(Js["type"]); } }
    }
}
