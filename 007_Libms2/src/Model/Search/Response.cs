/*
 * Models search results: a total count, and entries with uploader, path chain, volumes, tags and
 * viewing flags. ResultEntry's computed properties classify an entry purely from type, home and
 * whether volumes is non-empty. GetFirstVolumePermissionsOrDefault reads permissions from the
 * first volume only.
 */
using System.Collections.Generic;

namespace Libms2.Model.Search
{
    public class Uploader
    {
        public int id { get; set; }
        public int account_id { get; set; }
        public string login { get; set; }
        public string name { get; set; }
        public string user_name { get; set; }
        public string avatar_url { get; set; }
    }

    public class PathEntry
    {
        public string type { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public bool isVolume { get; set; }
        public bool isArchive { get; set; }
        public string modified_at { get; set; }
    }

    public class PathCollection
    {
        public int total_count { get; set; }
        public List<PathEntry> entries { get; set; }
    }

    public class Extra
    {
    }

    public class ResultEntry
    {
        public string type { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string modified_at { get; set; }
        public long? size { get; set; }
        /// <summary>
        /// home only matters together with IsFolder, in IsMyFolder.
        /// </summary>
        public bool home { get; set; }
        /// <summary>
        /// Tags and properties stay untyped object lists.
        /// </summary>
        public List<object> tags { get; set; }
        public List<object> properties { get; set; }
        public List<object> property_values { get; set; }
        public Uploader uploader { get; set; }
        public PathCollection path_collection { get; set; }
        /// <summary>
        /// The classification properties below treat null and empty alike. One or more volumes
        /// makes IsBelongsToProjectFolder true even for a file.
        /// </summary>
        public List<Volume> volumes { get; set; }
        public bool pdf_viewable { get; set; }
        public bool pdf_convertible { get; set; }
        public bool? streamable { get; set; }
        public bool streamable_audio { get; set; }
        public bool text_viewable { get; set; }
        public bool can_upgrade { get; set; }
        public bool without_poster { get; set; }
        public Extra extra { get; set; }



        /// <summary>
        /// Returns the first volume's permissions and never looks at later volumes. Null or empty
        /// volumes, or a null my_permissions on that volume, give a new all-true Permissions.
        /// </summary>
        public Permissions GetFirstVolumePermissionsOrDefault()
        {
            if (volumes != null) foreach (var volume in volumes) return volume.my_permissions ?? Permissions.DefaultPermissions;
            return Permissions.DefaultPermissions;
        }

        /// <summary>
        /// Anything not exactly "file" counts as a folder, including a null or unexpected type.
        /// </summary>
        public bool IsFolder => type != "file";

        /// <summary>
        /// 指定したitemがtopのフォルダかどうかの判定
        /// </summary>
        public bool IsMyFolder => IsFolder && home;

        /// <summary>
        /// 指定したitemがmy_folderもしくはその子供かどうかの判定
        /// </summary>
        public bool IsBelongsToMyFolderOrDescendant => volumes == null || volumes.Count == 0;

        /// <summary>
        /// 指定したitemがprojectかどうかの判定
        /// </summary>
        public bool IsProjectFolder => IsFolder && volumes != null && volumes.Count != 0;

        /// <summary>
        /// 指定したitemがprojectかそれの子会子供かどうかの判定
        /// </summary>
        public bool IsBelongsToProjectFolder => volumes != null && volumes.Count != 0;
    }

    /// <summary>
    /// Top-level search result: total_count alongside the entries list.
    /// </summary>
    public class Response
    {
        public int total_count { get; set; }
        public List<ResultEntry> entries { get; set; }
    }
}
