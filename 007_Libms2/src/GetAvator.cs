using System.IO;

namespace Libms2
{
    /// <summary>
    /// S, AvatorType and PixcelRatio are nullable so an unset value can be told apart from zero.
    /// </summary>
    public class GetAvatorRequest
    {
        /// <summary>
        /// メール (avator_type = user 時要)
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// サイズ (Default:60)
        /// </summary>
        public int? S { get; set; }

        /// <summary>
        /// (account/group)
        /// </summary>
        public int? AvatorType { get; set; }

        /// <summary>
        /// (1/2)
        /// </summary>
        public int? PixcelRatio { get; set; }
        
        public string AvatarUrl { get; set; }
    }

    /// <summary>
    /// The body is kept as a MemoryStream, with its content type beside it as a plain string.
    /// </summary>
    public class GetAvatorResponse
    {
        public System.IO.MemoryStream Bin { get; set; }
        public string ContentType { get; set; }
    }
}
