/*
 * Typed read-only views over JSON returned for users, groups and volumes. Each property reads its
 * key from the wrapped Json.NET token on every access, so nothing is cached, and all wrappers
 * built from the same object see the same data. Nested properties such as Volumes, Entries and
 * VolumeUsers wrap sub-objects or array elements in further entry classes, and ToPocoModel
 * converts a volume into a Model.Volume through Json.NET.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Libms2 {
    public class UserEntry : JsonResponse
    {
        public string Id {
            get {
                // A missing key gives null from the indexer, which Convert.ToString turns into an
                // empty string; the other string getters here behave the same.
                return Convert.ToString(Js["id"]);
            }
        }

        public string AccountId
        {
            get
            {
                return Convert.ToString(Js["account_id"]);
            }
        }

        public string Login {
            get {
                return Convert.ToString(Js["login"]);
            }
        }

        public string EMail
        {
            get
            {
                return Convert.ToString(Js["email"]);
            }
        }

        public string Name {
            get {
                return Convert.ToString(Js["name"]);
            }
        }

        public long? SpaceAmount
        {
            get {
                var key = "space_amount";
                // Only a JSON integer counts: 1024 gives 1024, while the string "1024", 1.5, null
                // or a missing key all give null.
                if (Js[key] is JValue v1 && v1.Type == JTokenType.Integer)
                {
                    return Convert.ToInt64(Js[key]);
                }
                else
                {
                    return null;
                }
            }
        }

        public long? SpaceUsed
        {
            get {
                var key = "space_used";
                if (Js[key] is JValue v1 && v1.Type == JTokenType.Integer)
                {
                    return Convert.ToInt64(Js[key]);
                }
                else
                {
                    return null;
                }
            }
        }

        public string CloudHome {
            get {
                return Convert.ToString(Js["cloud_home"]);
            }
        }

        /// <summary>
        /// The sub-object is cast, not copied, so the wrapper shares it with this entry; a missing
        /// key leaves the wrapper's Js null, and a value that is not an object makes the cast
        /// throw.
        /// </summary>
        public VolumesEntry Volumes {
            get {
                return new VolumesEntry {
                    Js = (JObject)Js["volumes"]
                };
            }
        }

        public EnterprisesEntry Enterprises {
            get {
                return new EnterprisesEntry {
                    Js = (JObject)Js["enterprises"]
                };
            }
        }

        public ClientApplicationEntry App {
            get {
                return new ClientApplicationEntry {
                    Js = (JObject)Js["app"]
                };
            }
        }

        public string AvatarUrl
        {
            get
            {
                return Convert.ToString(Js["avatar_url"]);
            }
        }

        public string Role
        {
            get
            {
                return Convert.ToString(Js["role"]);
            }
        }
        public string GroupId
        {
            get
            {
                return Convert.ToString(Js["group_id"]);
            }
        }

        public string family_name
        {
            get
            {
                return Convert.ToString(Js["family_name"]);
            }
        }
        public string first_name
        {
            get
            {
                return Convert.ToString(Js["first_name"]);
            }
        }
    }

    /// <summary>
    /// Built on JsonResponse2, so Js may be any JToken, but the string indexer used by these
    /// getters only works when that token is an object.
    /// </summary>
    public class GroupEntry : JsonResponse2 {
        public string GroupId {
            get {
                return Convert.ToString(Js["id"]);
            }
        }

        public string Name {
            get {
                return Convert.ToString(Js["name"]);
            }
        }

        public string CommonName {
            get {
                return Convert.ToString(Js["common_name"]);
            }
        }

        public long? SpaceUsed
        {
            get {
                var key = "space_used";
                if (Js[key] is JValue v1 && v1.Type == JTokenType.Integer)
                {
                    return Convert.ToInt64(Js[key]);
                }
                else
                {
                    return null;
                }
            }
        }
    }

    public class VolumesEntry : JsonResponse {
        public int TotalCount {
            get {
                return Convert.ToInt32(Js["total_count"]);
            }
        }

        /// <summary>
        /// Builds a new array on each read. The entries key must hold an array whose elements are
        /// all objects, since each one is cast to JObject, and a missing array makes the loop
        /// throw.
        /// </summary>
        public VolumeEntry[] Entries {
            get {
                var result = new System.Collections.Generic.List<VolumeEntry>();
                foreach (JObject e in Js["entries"] as JArray) {
                    result.Add(new VolumeEntry {
                        Js = e
                    });
                }
                return result.ToArray();
            }
        }
    }

    public class VolumeEntry : JsonResponse {
        public string Id {
            get {
                return Convert.ToString(Js["id"]);
            }
        }

        public string NameWithoutPrefix {
            get {
                return Convert.ToString(Js["name_without_prefix"]);
            }
        }
        public string Name
        {
            get {
                return Convert.ToString(Js["name"]);
            }
        }

        public long? VolSizeLimit {
            get {
                var key = "vol_size_limit";
                if (Js[key] is JValue v1 && v1.Type == JTokenType.Integer)
                {
                    return Convert.ToInt64(Js[key]);
                }
                else
                {
                    return null;
                }
            }
        }

        public long? VolSize {
            get {
                var key = "vol_size";
                if (Js[key] is JValue v1 && v1.Type == JTokenType.Integer)
                {
                    return Convert.ToInt64(Js[key]);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same rules as Entries, applied to the volume_users array.
        /// </summary>
        public VolumeUserEntry[] VolumeUsers {
            get {
                var result = new System.Collections.Generic.List<VolumeUserEntry>();
                foreach(JObject e in Js["volume_users"] as JArray) {
                    result.Add(new VolumeUserEntry {
                        Js = e
                    });
                }
                return result.ToArray();
            }
        }
        public string VolumeType {
            get {
                return Convert.ToString(Js["volume_type"]);
            }
        }

        /// <summary>
        /// Maps the whole volume object onto Model.Volume through Json.NET's ToObject with the
        /// default serializer settings.
        /// </summary>
        public Model.Volume ToPocoModel()
            => ((JToken)Js).ToObject<Model.Volume>();
    }
}
