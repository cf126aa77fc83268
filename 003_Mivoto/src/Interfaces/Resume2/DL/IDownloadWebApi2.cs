/*
 * Downloads a byte range of an item and fetches that item's SHA-1 hash as raw bytes.
 */
using System.Net.Http;
using System.Threading.Tasks;


namespace Mivoto.Interfaces.Resume2.DL
{
    public interface IDownloadWebApi2
    {
        Task<IDownloadItemResponse> DownloadItemAsync(string item_id, long from, long to);

        Task<byte[]> Sha1HashAsync(string item_id);
    }
}
