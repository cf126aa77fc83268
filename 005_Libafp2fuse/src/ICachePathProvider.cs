/*
 * Exposes a cache path as an MPUt value that implementers supply.
 */
namespace Libafp2fuse
{
    public interface ICachePathProvider
    {
        MPUt CachePath { get; }
    }
}
