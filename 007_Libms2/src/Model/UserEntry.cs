/*
 * Maps a user record whose id may arrive in either id or account_id. Volume and enterprise lists
 * come wrapped in count-plus-entries containers. The accessors choose which id to return and build
 * a display name from the name parts.
 */
using System;

namespace Libms2.Model
{
    public class UserEntry
    {
        public string id;
        public string account_id;   // リストで検索した場合は、idとaccount_id両方の値が存在すればaccount_idが正しい。
        public string login;
        public string email;
        public string name;
        public Int64? space_amount;
        public Int64? space_used;
        public String cloud_home;
        public Volumes volumes;
        public Enterprises enterprises;
        public ClientApplicationEntry app;
        public string avatar_url;
        public string role;
        public string group_id;
        public string family_name;
        public string first_name;
        public string post;

        /// <summary>
        /// ユーザのidを取得.
        /// ※エンドポイントが異なるとidの位置が違うことが有る.
        /// </summary>
        public string getUserId()
        {
            // account_id is returned only when both fields are set; if only account_id is set, id
            // is returned, which is null.
            if (id != null && account_id != null)
            {
                return account_id;
            }
            return id;
        }

        /// <summary>
        /// ユーザのaddress(=email)を取得.
        /// ※エンドポイントが異なるとemailの位置が違うことが有る.
        /// </summary>
        public string getAddress()
        {
            return email;
        }

        public string getDisplayName()
        {
            // name is used only when both name parts are absent; otherwise the parts are joined
            // with a space and trimmed, so family A with no first name gives A, and all three null
            // gives an empty string.
            if (name != null && family_name == null && first_name == null)
            {
                return name;
            }
            return ((family_name == null ? "" : family_name) + " " + (first_name == null ? "" : first_name)).ToString().Trim();
        }
    }

    public class Volumes
    {
        public int total_count;
        public Volume[] entries;
    }

    public class Enterprises
    {
        public int total_count;
        public Enterprise[] entries;
    }
}
