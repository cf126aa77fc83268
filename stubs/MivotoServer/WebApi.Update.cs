using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MivotoServer
{
    /// <summary>
    /// The front page and the program's updates: the appcast and the update files that the data
    /// folder's .updates/ holds, for anyone (the update check needs no sign-in).
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// The front page (which the network diagnosis asks for): links to the files of .updates/.
        /// </summary>
        [Route("GET", "/", Anonymous = true)]
        private Reply GetRoot(Request r) => new Reply
        {
            ContentType = "text/html; charset=utf-8",
            Body = Encoding.UTF8.GetBytes("<!DOCTYPE html><title>Mivoto</title><ul>" + string.Concat(UpdateFiles().Select(name =>
                $"<li><a href=\"/updates/{Uri.EscapeDataString(name)}\">{WebUtility.HtmlEncode(name)}</a></li>")) + "</ul>"),
        };

        /// <summary>
        /// The Sparkle appcast, .updates/appcast.xml (Mivoto's AppcastUrl setting names it).
        /// </summary>
        [Route("GET", "/appcast.xml", Anonymous = true)]
        private Reply GetAppcast(Request r) => UpdateFile("appcast.xml", "application/rss+xml; charset=utf-8");

        /// <summary>
        /// A file of .updates/, such as the update an appcast item's enclosure names.
        /// </summary>
        [Route("GET", "/updates/{name}", Anonymous = true)]
        private Reply GetUpdateFile(Request r) => UpdateFile(r.Params["name"], "application/octet-stream");

        private string[] UpdateFiles()
        {
            var dir = System.IO.Path.Combine(dataDir, ".updates");
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(System.IO.Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        /// <summary>
        /// The file of .updates/ of that name; 404 for a name that is none of them.
        /// </summary>
        private Reply UpdateFile(string name, string contentType) => UpdateFiles().Contains(name)
            ? new Reply { ContentType = contentType, Body = File.ReadAllBytes(System.IO.Path.Combine(dataDir, ".updates", name)) }
            : throw new ApiError(404, new { error = "not_found", message = name });
    }
}
