using System.Drawing;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
    /// <summary>
    /// Fetches the picture behind an avatar or group-icon URL of the service (AvatarResolver).
    /// </summary>
    public interface IGetAvatarApi
    {
        Task<Bitmap> GetAvatarAsync(string url);
    }
}
