/*
 * Asynchronously gets an item's SHA-1 hash as lowercase text.
 */
using Libms2.Model;
using System.Threading.Tasks;

namespace Mivoto.Interfaces
{
    public interface ISha1HashLowerTextApi
    {
        Task<string> Sha1HashLowerTextAsync(string item_id);
    }
}
