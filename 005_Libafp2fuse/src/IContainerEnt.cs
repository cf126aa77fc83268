namespace Libafp2fuse
{
    /// <summary>
    /// Marks an entry that holds other entries (root, volume, directory): it can be listed.
    /// </summary>
    public interface IContainerEnt
    {
    }
}
