/*
 * Search and display helpers: a case-insensitive substring search over list view item text, and
 * truncation at a word boundary with an ellipsis.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Mivoto.Extensions
{
    static class ListViewExtensions
    {
        /// <summary>
        /// 検索文字列に該当するアイテムを返す
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static ListViewItem[] Find(this ListView listView, string keyword)
        {
            return FindItems(listView, keyword, 0);
        }

        public static ListViewItem[] FindItems(this ListView listView, string keyword, int index)
        {
            var items = new List<ListViewItem>();
            foreach (ListViewItem item in listView.Items)
            {
                // Both sides are lowercased with the invariant culture, so an item "Report"
                // matches the keyword "rep"; an empty keyword matches every item and a null
                // keyword throws.
                if (item.Text.ToLowerInvariant().Contains(keyword.ToLowerInvariant()))
                {
                    items.Add(item);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// 文字列を指定した長さに切り詰め、省略記号を付けて返す
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Ellipsis(this string text, int length)
        {
            if (text.Length <= length) // 制限の長さ以下の場合
            {
                return text;
            }
            // Cuts at the first space at or after length so words stay whole: for "hello world
            // foo" with length 3, the space is found at 5 and the result is "hello...".
            int index = text.IndexOf(" ", length);
            if (index >= 0)
            {
                return text.Substring(0, index) + "...";
            }
            // With no later space the cut falls exactly at length, and the three dots are added
            // after it.
            return text.Substring(0, length) + "...";
        }
    }
}
