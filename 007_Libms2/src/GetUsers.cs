/*
 * User-list response that wraps each child of its JSON as a UserEntry; the request type has no
 * members.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Libms2
{
    public class GetUsersRequest
    {

    }
    public class GetUsersResponse : JsonResponse2
    {
        public UserEntry[] Users { get {
                var a = new List<UserEntry>();
                foreach (JObject jo in Js.Children()) a.Add(new UserEntry { Js = jo });
                return a.ToArray();
            } }
    }
}
