/*
 * Starts object storage setup asynchronously; the process manager passes its session token, which
 * is cancelled when the connection drops.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mivoto.Usecases
{
    public interface IObjectStorageExtendedUsecase
    {
        Task InitializeObjectStorageAsync(CancellationToken onDisconnect = default);
    }
}
