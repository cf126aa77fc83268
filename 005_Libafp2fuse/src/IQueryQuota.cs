/*
 * Read-only view of a quota as two long values: the amount and the amount used.
 */
namespace Libafp2fuse
{
    public interface IQueryQuota
    {
        long SpaceAmount { get; }
        long SpaceUsed { get; }
    }
}
