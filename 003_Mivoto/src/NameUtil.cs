using Libms2.Model;
using System.Text;

namespace Mivoto
{
    /// <summary>
    /// プロジェクト名、ユーザー名などを見るための便宜用法集
    /// </summary>
    public class NameUtil
    {
        /// <summary>
        /// ユーザーとボリュームの対から
        /// 一意なキーを提供する
        /// </summary>
        /// <returns></returns>
        public static string GetUnique(UserEntry user, Volume volume)
        {
            // The ":" is always added, so (null, null) gives ":" and a user with no volume gives
            // "user:". Keep this in step with MivotoMount.MountKey.
            StringBuilder sb = new StringBuilder();
            if (user != null)
                sb.Append(user.id);
            sb.Append(":");
            if (volume != null)
                sb.Append(volume.id);
            return sb.ToString();
        }
    }
}
