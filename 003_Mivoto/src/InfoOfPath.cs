using Libms2.Model;

namespace Mivoto
{
    /// <summary>
    /// ひとつのパスから解析される情報。
    /// </summary>
    public class InfoOfPath
    {
        /// <summary>
        /// マイフォルダ自身のパスなら true。
        /// ファイルのパスなら false
        /// </summary>
        public bool MyfolderItself
        {
            get
            {
                // A volume-relative Location of exactly "/" means the item is the My Folder
                // itself.
                return Location == "/";
            }
        }
        /// <summary>
        /// 元パスに対応するマウント情報。
        /// </summary>
        public MountInfo MountInfo { get; set; }

        /// <summary>
        /// ボリュームルート相対のパス。
        /// </summary>
        public string Location = "";

        /// <summary>
        /// マウントルートそのものを指すなら true
        /// </summary>
        public bool MountRootItself { get; set; }
    }
}
