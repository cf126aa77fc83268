/*
 * Body shapes for renaming an item by name and for moving one under a parent id.
 */
namespace Libms2.Model
{
    public class PutRenameItemRequest
    {
        public string name { set; get; }
    }

    public class ParentInRequest
    {
        public string id { set; get; }
    }

    public class PutMoveItemRequest
    {
        public string name { set; get; }
        public ParentInRequest parent { set; get; }
    }
}
