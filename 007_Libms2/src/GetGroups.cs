/*
 * Group-list response whose Groups property wraps each JSON child as a GroupEntry, with a request
 * carrying only an enterprise id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Libms2
{
    public class GetGroupsRequest
    {
        public string EnterpriseId { get; set; }
    }
    public class GetGroupsResponse : JsonResponse2
    {
        public GroupEntry[] Groups
        {
            get
            {
                var a = new List<GroupEntry>();
                // Each child must be a JSON object; a fresh array is built on each read.
                foreach (JObject jo in Js.Children()) a.Add(new GroupEntry { Js = jo });
                return a.ToArray();
            }
        }
    }
}
