using Libms2.Model;

namespace Mivoto
{
    /// <summary>
    /// 接続とマウント準備の間に行き交う「接続情報」
    /// </summary>
    public class MountInfo
    {

        /// <summary>
        /// プロジェクトなら true
        /// </summary>
        public bool IsProject { get; set; }

        /// <summary>
        /// ユーザーのホームなら true。
        /// プロジェクトの場合は falseでよい。
        /// </summary>
        public bool IsHome { get; set; }

        /// <summary>
        /// 共有されたものなら true
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// ユーザー名を表示しないなら true
        /// </summary>
        public bool hide_user_name { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 権限情報
        /// </summary>
        public Permissions Permissions{ get; set; }

        /// <summary>
        /// 権限情報が不確定ならデフォルト値に差し替えて返る。
        /// </summary>
        /// <returns></returns>
        public Permissions GetPermissionsOrDefault()
        {
            // Callers never get null; a missing permission set is replaced by the library's
            // default.
            return Permissions ?? Libms2.Model.Permissions.DefaultPermissions;
        }
    }
}
