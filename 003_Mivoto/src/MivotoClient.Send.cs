using System.Drawing;
using System.Threading.Tasks;
using Libms2;

namespace Mivoto
{
    /// <summary>
    /// The calls of the send, share-link and metadata screens.
    /// </summary>
    public partial class MivotoClient
    {
        /// <summary>
        /// The file's thumbnail (GetThumbnailRequest's defaults: a square png of at most 128 px at
        /// pixel ratio 2); null when the file has none.
        /// </summary>
        public Task<Bitmap> GetThumbnailAsync(string id)
        {
            var want = new GetThumbnailRequest { Id = id };
            return CallImageAsync(new BaseRequest("/files/{id}/thumbnail").Path("id", Utenc.UrlEncode(want.Id))
                .Query("format", want.Format).Query("style", want.Style).Query("page", want.Page.ToString())
                .Query("max_width", want.MaxWidth.ToString()).Query("max_height", want.MaxHeight.ToString())
                .Query("pixel_ratio", want.PixelRatio.ToString()));
        }
    }
}
