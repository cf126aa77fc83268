using System.Threading.Tasks;
using Libms2;
using SearchRequest = Libms2.Model.Search.Request;
using SearchResponse = Libms2.Model.Search.Response;

namespace Mivoto
{
    /// <summary>
    /// The call of the search window.
    /// </summary>
    public partial class MivotoClient
    {
        /// <summary>
        /// The items the user may see whose names hold every keyword of the request.
        /// </summary>
        public Task<SearchResponse> SearchAsync(SearchRequest request)
        {
            return CallAsync<SearchResponse>(new BaseRequest("/search").Post().Json(request));
        }
    }
}
