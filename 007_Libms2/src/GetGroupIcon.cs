/*
 * Request and response shapes for fetching a group icon: the group id, an optional size and pixel
 * ratio that stay null when unset, and the returned bytes with their content type.
 */
using System.IO;

namespace Libms2
{
    public class GetGroupIconRequest
    {
        public string GroupId { get; set; }
        
        /// <summary>
        /// サイズ (Default:60)
        /// </summary>
        public int? S { get; set; }

        /// <summary>
        /// (1/2)
        /// </summary>
        public int? PixcelRatio { get; set; }

        public string AvatarUrl { get; set; }
    }

    public class GetGroupIconResponse
    {
        public System.IO.MemoryStream Bin { get; set; }
        public string ContentType { get; set; }
    }
}
