/*
 * Callback interface that receives a disk-full notice with the object that raised it.
 */
namespace Libafp2fuse
{
    public interface IDiskFullNotify
    {
        void DiskIsFull(object sender);
    }
}
