/*
 * Carries a shell menu choice as a feature name plus the paths of the target files. It is built
 * either from a list of files or by parsing a request string of the form feature?files=..., where
 * the URL-decoded files value holds paths separated by newlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Mivoto
{
    /// <summary>
    /// シェル拡張などから出力される、そのファイルのメニューが選ばれた時をお知らせするイベントの引数
    /// </summary>
    public class ShellMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Only these verbs may carry a file list when parsed from a request string. Any other verb
        /// is kept in What but gets no Files.
        /// </summary>
        private string[] ActiveFeatures = new string[] {
            MivotoShlExt.MivotoFeatureVerbs.FileSend,
            MivotoShlExt.MivotoFeatureVerbs.FileWeb,
            MivotoShlExt.MivotoFeatureVerbs.FileComment,
            MivotoShlExt.MivotoFeatureVerbs.FileLocalSend,
            MivotoShlExt.MivotoFeatureVerbs.Metadata,
            MivotoShlExt.MivotoFeatureVerbs.FileLink,
            MivotoShlExt.MivotoFeatureVerbs.StormUpload,
            MivotoShlExt.MivotoFeatureVerbs.ResumeUpload,
        };

        public ShellMenuEventArgs(IEnumerable<string> files, string what)
        {
            What = what;
            // Snapshots the sequence once; a null files argument throws ArgumentNullException.
            Files = files.ToArray();
        }

        public ShellMenuEventArgs(string row)
        {
            var dia = row.Split(new char[] {'?' });
            What = dia[0];
            // The query is read only for a listed feature with exactly one '?'; otherwise Files
            // stays null. For example, "verb?files=a%0Ab" gives What "verb" and Files ["a", "b"]
            // when verb is listed.
            if (ActiveFeatures.Contains(What) && dia.Length == 2)
            {
                var qs = dia[1].Split(new char[] { '&'});
                foreach (var it in qs)
                {
                    // Splitting into at most two parts keeps any '=' inside the value, and a
                    // repeated files key replaces the earlier one.
                    var kv = it.Split(new char[] { '=' }, 2);
                    if (kv[0].Equals("files") && kv.Length == 2)
                    {
                        Files = HttpUtility.UrlDecode(kv[1]).Split(new char[] { '\n' });
                    }
                }
            }

        }

        /// <summary>
        /// 選ばれたメニューの機能名。
        /// </summary>
        public string What
        {
            get;
            set;
        }

        /// <summary>
        /// 対象ファイルのパス。改行区切りで渡されたものを分割している。
        /// </summary>
        public string[] Files
        {
            get;
            set;
        }
    }
}
