/*
 * Maps a project or archive volume, including the caller's role, rank and permissions.
 * volume_users arrives as a loosely typed JSON container, either a bare array of members or an
 * object holding entries and total_count. The accessors deserialize it again on every call, and
 * the owner check and member count build on them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Libms2.Model
{
   /**
    * {
    * id
    * name_without_prefix
    * name
    * vol_size_limit
    * vol_size
    * volume_users
    * volume_type
    * item_id
    * relationship
    * my_notified
    * my_role
    * my_rank
    * hide_user_name
    * }";
    */
   public class Volume
   {
      public String id;
      public String name_without_prefix;
      public String name;
      public long? vol_size_limit;
      public long? vol_size;
      public JContainer volume_users;  // GET /volumes/idなど
      public string volume_type;       // 1: プロジェクト, 2: アーカイブ
      public string item_id;           // フォルダID
      public int? relationship;
      public bool my_notified;
      public int my_role;         // 0:空, 1:管理者, 2:編集者, 3:閲覧者, 4:プレビュー, 5:アップローダー
      public long my_rank;        // 1:空, 100:管理者, 200:編集者, 300:閲覧者, 400:プレビュー, 500:アップローダー
      public bool hide_user_name;   // ユーザ名をランダムで表示するプロジェクトかどうか?

      /// <summary>
      /// Starts as Permissions.DefaultPermissions, which remains in place when the data omits
      /// my_permissions.
      /// </summary>
      public Permissions my_permissions = Permissions.DefaultPermissions;

      /// <summary>
      /// プロジェクトかどうかの判定
      /// </summary>
      public bool isProject()
      {
         return "1".Equals(volume_type);
      }

      /// <summary>
      /// アーカイブかどうかの判定
      /// </summary>
      public bool isArchive()
      {
         return "2".Equals(volume_type);
      }

      /// <summary>
      /// 指定ユーザがオーナーかどうか
      /// </summary>
      public bool isUserOwner(string id)
      {
         // An owner is a member whose role string is "0"; user ids are compared with ordinal
         // equality, and an absent or unrecognized volume_users gives false.
         return GetVolumeUsers().Any((volumeUser) => volumeUser.user_id == id && volumeUser.role == "0");
      }

      /// <summary>
      /// プロジェクトのメンバ一覧
      /// </summary>
      public VolumeUser[] GetVolumeUsers()
      {
         // An array is read directly as members. An object is read as VolumeUsers and its entries
         // are taken, or an empty array if entries is missing. Null or any other token gives an
         // empty array. Every call deserializes again, so calling this inside a loop repeats the
         // work.
         if (volume_users is JArray volumeUsersArray)
            return new JsonSerializer().Deserialize<VolumeUser[]>(new JTokenReader(volumeUsersArray));

         else if (volume_users is JObject volumeUsersObject)
            return new JsonSerializer().Deserialize<VolumeUsers>(new JTokenReader(volumeUsersObject)).entries?.ToArray() ?? new VolumeUser[0];

         else return new VolumeUser[] { };
      }

      public override string ToString()
      {
         // Shows the name and rank, for example Docs @200.
         return string.Format("{0} @{1}", name, my_rank);
      }

      /// <summary>
      /// Private shape that binds only total_count, so counting does not build member objects.
      /// </summary>
      class VolumeUsers2
      {
         public int? total_count;
      }

      /// <summary>
      /// プロジェクトのメンバの数
      /// </summary>
      public int? GetVolumeUsersCount()
      {
         // Only the object form carries a count; the bare array form returns null rather than its
         // length, and so does an object without total_count.
         if (volume_users is JObject volumeUsersObject)
            return new JsonSerializer().Deserialize<VolumeUsers2>(new JTokenReader(volume_users)).total_count;

         return null;
      }

   }
}
