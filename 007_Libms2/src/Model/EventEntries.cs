/*
 * Models one raw activity-log record and turns it into a typed event or a normalized action name.
 * GetAsEvent picks an Events class from the literal action and the source item's type, copying
 * paths, inodes and schemes from target.item and target.to_item. getAction, isChange, getItem and
 * the last-path helpers instead look at which of the two items actually has a path or id. So a
 * move or copy lacking one side is reported differently there than by GetAsEvent.
 */
using System;
using System.Linq;

namespace Libms2.Model
{
    public class EventEntries
    {
        /// <summary>
        /// GetAsEvent parses this with DateTimeOffset.Parse, which throws FormatException on the
        /// empty default, so a record turned into an event needs a timestamp string.
        /// </summary>
        public string performed_at = "";
        public string action = "";
        public string action_id = "";
        /// <summary>
        /// The sub-objects start as empty instances so a newly built EventEntries can be navigated
        /// without null checks; assigning null to one later removes that guarantee.
        /// </summary>
        public Account account = new Account();
        public Target target = new Target();
        public Access access = new Access();

        /// <summary>
        /// Tests the conditions in order and returns on the first match, so each action and type
        /// pair maps to exactly one class. Only files have a modify event, so a modified folder
        /// falls through to Unknown. An unknown action or a null or unexpected item type also falls
        /// through. The raw action is used here, not getAction, so a move whose to_item has no path
        /// still becomes FileMoved, with a null or empty NewPath.
        /// </summary>
        public Events.IEvent GetAsEvent()
        {
            var peformedAt = DateTimeOffset.Parse(performed_at);
            if (action == "create" && target.item.type == "file") return new Events.FileCreated
            {
                Path = target.item.path,
                INode = target.item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                Scheme = new ItemScheme(target.item.scheme)
            };
            if (action == "create" && target.item.type == "folder") return new Events.FolderCreated
            {
                Path = target.item.path,
                INode = target.item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                Scheme = new ItemScheme(target.item.scheme)
            };
            // Trash events copy only the source path and scheme; no inode is taken.
            if (action == "trash" && target.item.type == "file") return new Events.FileTrashed
            {
                Path = target.item.path,
                PerformedAt = peformedAt,
                ActionId = action_id,
                Scheme = new ItemScheme(target.item.scheme)
            };
            if (action == "trash" && target.item.type == "folder") return new Events.FolderTrashed
            {
                Path = target.item.path,
                PerformedAt = peformedAt,
                ActionId = action_id,
                Scheme = new ItemScheme(target.item.scheme)
            };
            // Two-item actions take the old side from item and the new side from to_item, with a
            // separate scheme for each.
            if (action == "rename" && target.item.type == "file") return new Events.FileRenamed
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "rename" && target.item.type == "folder") return new Events.FolderRenamed
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "copy" && target.item.type == "file") return new Events.FileCopied
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "copy" && target.item.type == "folder") return new Events.FolderCopied
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "move" && target.item.type == "file") return new Events.FileMoved
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "move" && target.item.type == "folder") return new Events.FolderMoved
            {
                OldPath = target.item.path,
                NewPath = target.to_item.path,
                OldINode = target.item.inode,
                NewINode = target.to_item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                OldPathScheme = new ItemScheme(target.item.scheme),
                NewPathScheme = new ItemScheme(target.to_item.scheme)
            };
            if (action == "modify" && target.item.type == "file") return new Events.FileModified
            {
                Path = target.item.path,
                INode = target.item.inode,
                PerformedAt = peformedAt,
                ActionId = action_id,
                Scheme = new ItemScheme(target.item.scheme)
            };
            // Only the timestamp and action id survive; all target data is dropped.
            return new Events.Unknown {PerformedAt = peformedAt, ActionId = action_id};
        }

        /// <summary>
        /// item is the source side and to_item the destination side; create, trash and modify read
        /// item only.
        /// </summary>
        public class Target
        {
            public Item item = new Item();
            public Item to_item = new Item();
        }

        public class Item
        {
            public string id;
            public string type;
            public string path;
            /// <summary>
            /// Compared with "project" by isProject and wrapped in ItemScheme by GetAsEvent.
            /// </summary>
            public string scheme;
            public string project_name;
            public string inode;
        }

        public class Account
        {
            public int enterprise_id;
            public UserEntry user = new UserEntry();
        }

        public class Access
        {
            public string app = "";
        }

        /// <summary>
        /// Normalizes action; move and copy are checked for which side has a path, destination
        /// first. Example: "move" with an empty to_item.path gives "trash". With a destination but
        /// an empty item.path it gives "create", and with both paths it gives "move". If both paths
        /// are empty the destination check wins, giving "trash". Any unlisted action returns an
        /// empty string.
        /// </summary>
        public string getAction()
        {
            var actionOrg = "";
            if ("create".Equals(action))
                actionOrg = "create";
            else if ("trash".Equals(action))
                actionOrg = "trash";
            else if ("rename".Equals(action))
                actionOrg = "rename";
            else if ("move".Equals(action))
            {
                if(target.to_item == null || string.IsNullOrEmpty(target.to_item.path))
                {
                    actionOrg = "trash";
                }
                else if(target.item == null || string.IsNullOrEmpty(target.item.path))
                {
                    actionOrg = "create";
                }
                else
                {
                    actionOrg = "move";
                }
            }
            else if ("copy".Equals(action))
            {
                // A copy without a destination yields "no_permit_copy", which isChange does not
                // count as a change.
                if (target.to_item == null || string.IsNullOrEmpty(target.to_item.path))
                {
                    actionOrg = "no_permit_copy";
                }
                else if (target.item == null || string.IsNullOrEmpty(target.item.path))
                {
                    actionOrg = "create";
                }
                else
                {
                    actionOrg = "copy";
                }
            }
            else if ("modify".Equals(action))
                actionOrg = "modify";
            return actionOrg;
        }

        /// <summary>
        /// Checks the item chosen by getItem with a case-sensitive comparison, so that item's
        /// scheme must be non-null.
        /// </summary>
        public bool isProject()
        {
            return getItem().scheme.Equals("project");
        }

        /// <summary>
        /// Returns the last '/' segment of item.path, else of to_item.path, else no_permit_item.
        /// The call into getToItemLastPath happens only when to_item.path is set, which that method
        /// answers directly, so the two never bounce back and forth. Example: item.path "" and
        /// to_item.path "p/q/r.doc" give "r.doc".
        /// </summary>
        public string getItemLastPath(string no_permit_item)
        {
            if (!string.IsNullOrEmpty(target.item.path))
                return getLastPath(target.item.path);
            if (!string.IsNullOrEmpty(target.to_item.path))
                return getToItemLastPath(no_permit_item);

            return no_permit_item;
        }

        /// <summary>
        /// Mirrors getItemLastPath with to_item preferred. When both paths are empty, the
        /// placeholder goes through string.Format with no arguments, so brace escapes in it are
        /// applied; getItemLastPath returns it untouched.
        /// </summary>
        public string getToItemLastPath(string no_permit_item)
        {
            if (!string.IsNullOrEmpty(target.to_item.path))
                return getLastPath(target.to_item.path);
            if (!string.IsNullOrEmpty(target.item.path))
                return getItemLastPath(no_permit_item);

            return string.Format(no_permit_item);
        }

        /// <summary>
        /// Splits on '/' and takes the last element. A path with no slash comes back whole, and one
        /// ending in '/' gives "". Example: "a/b/c.txt" gives "c.txt". The catch fires only on a
        /// null path and then answers with item.path.
        /// </summary>
        private string getLastPath(string path)
        {
            try
            {
                string[] allPath = path.Split('/');
                return allPath[allPath.Length - 1];
            }
            catch (NullReferenceException)
            {
                return target.item.path;
            }
        }

        /**
         * Project判定のためにitemか、toItemのどちらの情報が有効かを判定するメソッドたち
         * */
        public Item getItem()
        {
            // item wins only when both its id and path are set; otherwise to_item is tried under
            // the same test. Failing both, item is returned even if empty, and isFolder and
            // isProject read its fields as they are.
            if (target.item != null
                    && !string.IsNullOrEmpty(target.item.id) && !string.IsNullOrEmpty(target.item.path))
            {
                return target.item;
            }

            if (target.to_item != null
                    && !string.IsNullOrEmpty(target.to_item.id) && !string.IsNullOrEmpty(target.to_item.path))
            {
                return target.to_item;
            }

            return target.item;
        }

        public Item getTargetItemFirst()
        {
            // Reverse priority of getItem: to_item first, needing id and path; otherwise item is
            // returned.
            if (target.to_item != null
                    && !string.IsNullOrEmpty(target.to_item.id) && !string.IsNullOrEmpty(target.to_item.path))
            {
                return target.to_item;
            }

            if (target.item != null && !(string.IsNullOrEmpty(target.item.id)))
            {
                return target.item;
            }

            return target.item;
        }

        /**
         * 指定したitemがfolder、ファイルの判定
         * */
        public bool isFolder()
        {
            // Case-sensitive match on the type of the item that getItem picks.
            return getItem().type.Equals("folder");
        }

        public bool isChange()
        {
            // True for the six normalized actions, so it is false only when getAction returns ""
            // or "no_permit_copy". Example: a raw "copy" with no destination path gives false.
            return ("create/trash/rename/move/copy/modify".Split('/').Contains(getAction()));
        }
    }
}
