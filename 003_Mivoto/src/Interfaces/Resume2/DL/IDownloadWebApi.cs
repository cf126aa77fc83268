/*
 * Asynchronously obtains a GetTokenResponse for an item id.
 */
using System.Net.Http;
using System.Threading.Tasks;

using Libms2.Model;

namespace Mivoto.Interfaces.Resume2.DL
{
    public interface IDownloadWebApi
    {
        Task<GetTokenResponse> GetTokenAsync(string item_id);
    }
}
