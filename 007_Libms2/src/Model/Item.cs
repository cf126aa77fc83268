using Libms2.Model.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Libms2.Model
{
    public class Item
    {
        // common
        public String type;
        public String id;
        public String name;
        public String modified_at;

        #region file only
        public long? size;
        /// <summary>
        /// Whether or not this PDF can be converted to the html format known as 'wdoc'
        /// </summary> 
        public bool pdf_viewable;
        /// <summary>
        /// Whether or not this image can be converted to the jpeg format to display on viewer
        /// </summary> 
        public bool pdf_convertible;
        public bool? streamable;
        public bool? streamable_audio;
        public bool can_upgrade;
        public bool without_poster;
        public Extra extra;
        public Volume[] volumes;
        #endregion

        #region folder only
        public Info info;
        public Parent parent;
        /// <summary>
        /// This field is never read; isProjectFolder works it out from volumes.
        /// </summary>
        private bool projectFolder = false;
        #endregion

        public Comments comments;
        public Tag[] tags;
        public PropertyValue[] property_values;
        public Property[] properties;
        public UserEntry uploader;
        public ItemCollection item_collection;
        public PathCollection path_collection;

        public bool isFolder()
        {
            return "folder".Equals(type);
        }

        public bool isFile()
        {
            return "file".Equals(type);
        }

        public override string ToString()
        {
            return name;
        }

        public class Extra
        {
            public int? page_count;
            public string pdf_version;
            public int? width;
            public int? height;
            public double? duration;
        }

        /// <summary>
        /// Returns the file extension part of the name of this instance in upper case.
        /// Returns an empty string if the name has no extension.
        /// </summary>
        /// <returns>The file extension in upper case.</returns>
        public string getFileExtensionUpperCase()
        {
            // An index below 1 also covers names that start with a dot, so ".env" gives "".
            var lastIndexOfPeriod = name.LastIndexOf('.');
            if (lastIndexOfPeriod < 1)
                return "";

            return name.Substring(lastIndexOfPeriod + 1).ToUpperInvariant();
        }

        /// <summary>
        /// Returns the file extension part of the name of this instance in lower case.
        /// Returns an empty string if the name has no extension.
        /// </summary>
        /// <returns>The file extension in lower case.</returns>
        public string getFileExtensionLowerCase()
        {
            return getFileExtensionUpperCase().ToLowerInvariant();
        }

        public class Info
        {
            public String parent_id;
        }

        public class Parent
        {
            public String id;
        }

        /// <summary>
        /// A file loses everything from its last dot onward, so "a.tar.gz" becomes "a.tar". A
        /// project folder loses one leading dot. This throws when type is null.
        /// </summary>
        public string getDisplayName()
        {
            if (type.Equals("file"))
            {
                // ファイル拡張子を除去
                int point = name.LastIndexOf(".");
                if (point != -1)
                {
                    return name.Substring(0, point);
                }
            }
            else if (type.Equals("folder") && this.isProjectFolder())
            {
                // プロジェクトルートは先頭の'.'を除去
                if (name.StartsWith("."))
                {
                    return name.Substring(1);
                }
            }
            return name;
        }

        public bool isProjectFolder()
        {
            // A folder counts as a project folder when it has at least one volume.
            return isFolder() && volumes != null && volumes.Length > 0;
        }

        /// <summary>
        /// My Files or My Bucket か判定
        /// </summary>
        public bool isHome()
        {
            // Only the ids "0" and "01" count as home.
            var homeIds = new[] { "0", "01" };
            return homeIds.Contains(id);
        }

        /// <summary>
        /// アーカイブファイルか判定
        /// </summary>
        public bool isArchive()
        {
            // Only the first volume decides this.
            return volumes != null && volumes.Length > 0 && volumes[0].isArchive();
        }

        /// <summary>
        /// 親ディレクトリのIDを取得
        /// </summary>
        public string getParentId()
        {
            // info.parent_id wins over parent.id.
            if (info != null && info.parent_id != null)
                return info.parent_id;
            else if (parent != null && parent.id != null)
                return parent.id;
            else
                return null;
        }

        /// <summary>
        /// Anything other than "file", null included, maps to "folders".
        /// </summary>
        public string getItemType()
        {
            if ("file".Equals(type))
            {
                return "files";
            }
            else
            {
                return "folders";
            }
        }

        public bool isMultiPages()
        {
            return extra != null && extra.page_count.HasValue && extra.page_count.Value > 1;
        }

        /// <summary>
        /// A missing page_count counts as 1.
        /// </summary>
        public int getPageCount()
        {
            if (extra != null && extra.page_count.HasValue)
                return extra.page_count.Value;
            return 1;
        }

        public CommentEntry[] getCommentsOrEmpty()
        {
            if (comments == null || comments.entries == null)
                return new CommentEntry[] { };
            return comments.entries;
        }

        public class ItemCollection
        {
            public int total_count;
            public Item[] entries;
        }

        public string getUploaderId()
        {
            if (uploader == null)
                return null;
            return uploader.id;
        }

        public string getUploaderName()
        {
            if (uploader == null)
                return null;
            return uploader.name;
        }
    }
}
