/*
 * Maps an enterprise record whose settings are split into nested groups for item mails, templates,
 * comments, share links, visitors and entire-scope display options. Only the exact string OBJECT
 * STORAGE in storage_type counts as object storage, so any other value, including null, counts as
 * block storage. The Comments and ShareLink settings start as default instances, so they are
 * non-null when the data omits them, and comment deletion defaults to true.
 */
using Mivoto.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Libms2.Model
{
   public class Enterprise
   {
      public string id;
      public string name;
      public string domain;
      public string afps_url;
      public string auth_type;
      public string auth_address;
      public string storage_type;
      public string storage_address;
      public string account;
      public Settings settings;
      public int? mivoto_type;
      public string plan;

      public const string ObjectStorage = "OBJECT STORAGE";
      public const string BlockStorage = "BLOCK STORAGE";

      /// <summary>
      /// JsonIgnore keeps these derived flags out of serialized output, so only storage_type
      /// round-trips.
      /// </summary>
      [JsonIgnore]
      public bool IsBlockStorage => !IsObjectStorage;
      
      [JsonIgnore]
      public bool IsObjectStorage => storage_type == ObjectStorage;

      public class ItemMails
      {
         public bool auto_remove;
         public int default_limit;
         public bool dl_restricted;
         public bool password_required;
         public bool notify_default_off;
         public bool auto_send_password;
         public bool expires_at_required;
         public int max_limit;
      }

      public class Templates
      {
         public string item_mail_message;
         public string item_mail_title;
      }

      public class Comments
      {
         public bool deletable = true;
      }

      public class ShareLink
      {
         public bool enabled;
         public bool create_share_link;
      }

      public class Settings
      {
         public ItemMails item_mails;
         public Templates templates;
         public Entire entire;
         public Visitor visitor;
         public Comments comments = new Comments();
         public ShareLink share_link = new ShareLink();
      }

      public class Visitor
      {
         public bool ban_item_mail;
      }

      public class Entire
      {
         public bool with_sama;
         public bool show_group_icon;
      }
   }
}
