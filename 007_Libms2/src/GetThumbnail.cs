/*
 * Thumbnail request with defaults set at construction, and the binary response with its content
 * type.
 */
using System.IO;

namespace Libms2
{
    public class GetThumbnailRequest
    {
        public string Id { get; set;  }

        /// <summary>
        /// Defaults are png, square style, page 1, at most 128 by 128, and pixel ratio 2; callers
        /// override only what differs.
        /// </summary>
        public string Format { get; set; } = "png";
        public string Style { get; set; } = "square";
        public int Page { get; set; } = 1;
        public int MaxHeight { get; set; } = 128;
        public int MaxWidth { get; set; } = 128;
        public int PixelRatio { get; set; } = 2;
    }

    public class GetThumbnailResponse
    {
        public System.IO.MemoryStream Bin { get; set; }
        public string ContentType { get; set; }
    }
}
