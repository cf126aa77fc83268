/*
 * Declares an empty LatestEvent class with no members.
 */
namespace Libms2.Model
{
    public class LatestEvent
    {
    }
}
