/*
 * Types for an address-list call: a request with no members and a response that exposes each
 * element of its JSON as an AddrEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Libms2
{
    public class GetAddressesRequest
    {

    }
    public class GetAddressesResponse : JsonResponse2
    {
        /// <summary>
        /// Every child of Js must be a JSON object or the cast throws; the array is rebuilt on each
        /// read.
        /// </summary>
        public AddrEntry[] Addresses
        {
            get
            {
                var a = new List<AddrEntry>();
                foreach (JObject jo in Js.Children()) a.Add(new AddrEntry { Js = jo });
                return a.ToArray();
            }
        }
    }
    public class AddrEntry : JsonResponse2
    {
        /// <summary>
        /// A missing key reads as an empty string through Convert.ToString.
        /// </summary>
        public string company { get { return Convert.ToString(Js["company"]); } }
        public string department { get { return Convert.ToString(Js["department"]); } }
        public string post { get { return Convert.ToString(Js["post"]); } }
        public string email { get { return Convert.ToString(Js["email"]); } }
        public string family_name { get { return Convert.ToString(Js["family_name"]); } }
        public string first_name { get { return Convert.ToString(Js["first_name"]); } }
    }
}
