/*
 * Models a paged item listing: a total count, optional offset and limit, and entries typed by a
 * type string.
 */
using System;

namespace Libms2.Model
{
    public class LsResponse
    {
        public long total_count { set; get; }
        public long? offset { set; get; }
        public long? limit { set; get; }
        public LsItem[] entries { set; get; }
    }

    public class LsItem
    {
        public string id { set; get; }
        public string name { set; get; }
        public string type { set; get; }
        public string modified_at { set; get; }
        public long? size { set; get; }

        public bool IsFolder
        {
            get { return type == "folder"; }
        }

        public bool IsFile
        {
            get { return type == "file"; }
        }

        /// <summary>
        /// Parses modified_at on every read with DateTime.Parse, which throws on null or
        /// unparseable text.
        /// </summary>
        public DateTime ModifiedAt
        {
            get { return DateTime.Parse(modified_at); }
        }
    }
}
