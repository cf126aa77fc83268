using System;
using Newtonsoft.Json;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// What may be done in the sync root: Flags for the item itself (add into it, delete it, rename
    /// it), DescendantFlags for everything below it.
    /// </summary>
    public class FileConstraint
    {
        [Flags]
        public enum Permit
        {
            None = 0,
            Add = 1,
            Delete = 2,
            Rename = 4,
            All = Add | Delete | Rename,
        }

        public Permit Flags { get; set; }
        public Permit DescendantFlags { get; set; }

        [JsonIgnore] public bool CanAdd => (Flags & Permit.Add) != 0;
        [JsonIgnore] public bool CanDelete => (Flags & Permit.Delete) != 0;
        [JsonIgnore] public bool CanRename => (Flags & Permit.Rename) != 0;

        /// <summary>The sync root: nothing is added, deleted or renamed there.</summary>
        public static FileConstraint ReadOnly => new FileConstraint { Flags = Permit.None, DescendantFlags = Permit.None };

        /// <summary>A folder the user has just made: everything is allowed in it.</summary>
        public static FileConstraint CanAll => new FileConstraint { Flags = Permit.All, DescendantFlags = Permit.All };

        /// <summary>My folder stays where it is; inside it everything is allowed.</summary>
        public static FileConstraint MyFolder => new FileConstraint { Flags = Permit.Add, DescendantFlags = Permit.All };

        /// <summary>A project of an owner, manager or editor: the project folder stays, inside it everything is allowed.</summary>
        public static FileConstraint EditorOrGreater => new FileConstraint { Flags = Permit.Add, DescendantFlags = Permit.All };

        /// <summary>A project of an uploader: items may be added, nothing deleted or renamed.</summary>
        public static FileConstraint Uploader => new FileConstraint { Flags = Permit.Add, DescendantFlags = Permit.Add };

        /// <summary>A project of a viewer or previewer: read only.</summary>
        public static FileConstraint Viewer => new FileConstraint { Flags = Permit.None, DescendantFlags = Permit.None };
    }
}
