/*
 * Async block storage initialization, taking a cancellation token named onDisconnect.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mivoto.Usecases {
    public interface IBlockStorageExtendedUsecase {
        Task InitializeBlockStorageAsync(CancellationToken onDisconnect);
    }
}
