/*
 * Models a listing node with type tests and permissions, and a response whose entries each hold
 * volumes.
 */
namespace Libms2.Model
{
    public class FolderNode
    {
        public string id;
        public string name;
        public string type;
        public bool volume;
        public int my_role;

        public bool IsFolder
        {
            get { return type == "folder"; }
        }

        public bool IsFile
        {
            get { return type == "file"; }
        }

        /// <summary>
        /// Starts as a fresh all-true Permissions object for each node unless it is replaced.
        /// </summary>
        public Permissions my_permissions = Permissions.DefaultPermissions;
    }

    public class ProjectItem
    {
        public Volume[] volumes;
    }

    public class ChildrenResponse
    {
        public ProjectItem[] entries;
    }
}
