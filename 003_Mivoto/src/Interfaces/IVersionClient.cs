/*
 * Exposes whether the running version is up to date.
 */
namespace Mivoto.Interfaces
{
    public interface IVersionClient
    {
        bool IsUpToDate { get; }
    }
}
