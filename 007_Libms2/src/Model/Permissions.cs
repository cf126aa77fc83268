/*
 * Holds per-item permission flags, mapped to snake_case JSON keys by Newtonsoft, each defaulting
 * to true.
 */
using Newtonsoft.Json;

namespace Libms2.Model
{
    public class Permissions
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new all-true instance; changing one never
        /// affects another.
        /// </summary>
        public static Permissions DefaultPermissions => new Permissions();
        /// <summary>
        /// Initializers run at construction, so a flag missing from deserialized JSON stays true.
        /// </summary>
        [JsonProperty("can_preview")] public bool canPreview = true;

        [JsonProperty("can_comment")] public bool canComment = true;

        [JsonProperty("can_download")] public bool canDownload = true;

        [JsonProperty("can_copy")] public bool canCopy = true;

        [JsonProperty("can_move")] public bool canMove = true;

        [JsonProperty("can_delete")] public bool canDelete = true;

        [JsonProperty("can_upload")] public bool canUpload = true;

        [JsonProperty("can_rename")] public bool canRename = true;

        [JsonProperty("can_share")] public bool canShare = true;

        [JsonProperty("can_send_item_box")] public bool canSendItemBox = true;

        [JsonProperty("can_edit_metadata")] public bool canEditMetadata = true;

        [JsonProperty("can_edit_contents")] public bool canEditContents = true;

        [JsonProperty("can_invite")] public bool canInvite = true;

        [JsonProperty("can_rename_volume")] public bool canRenameVolume = true;

        [JsonProperty("can_delete_volume")] public bool canDeleteVolume = true;
    }
}
