/*
 * Wraps a STORM request URI and reads its parts on demand: the user info, the host, the first two
 * path segments and the query parameters.
 */
using System;
using System.Web;

namespace Mivoto.Storm
{
    public class StormUrl
    {
        public static readonly string file = "file";
        public static readonly string folder = "folder";
        public static class UrlScheme
        {
            public const string resumable_upload = "resumable_upload";
            public const string resumable_download = "resumable_download";
        }

        public Uri Uri { get; set; }

        public string Login => Uri.UserInfo;
        public string Domain => Uri.Host;
        /// <summary>
        /// For a path like /file/abc, Segments is "/", "file/", "abc", so Type is "file" and Id is
        /// "abc". A URI with fewer segments throws.
        /// </summary>
        public string Type => Uri.Segments[1].Trim(Convert.ToChar("/"));
        public string Id => Uri.Segments[2].Trim(Convert.ToChar("/"));
        public string ResultUrl => $"http://{Uri.Host}:{Uri.Port}/f/{Id}";

        /// <summary>
        /// Each query-based property reparses Uri.Query on every access.
        /// </summary>
        public bool ResumeDownloadAction => HttpUtility.ParseQueryString(Uri.Query).Get("action") == StormUrl.UrlScheme.resumable_download;
        public bool ResumeUploadAction => HttpUtility.ParseQueryString(Uri.Query).Get("action") == StormUrl.UrlScheme.resumable_upload;
        
        public bool HasFileList => FileList.Length >= 1;

        /// <summary>
        /// Entries are split on newline and empty ones are dropped. A missing fileList parameter
        /// yields an empty array, so HasFileList is then false.
        /// </summary>
        public string[] FileList => HttpUtility.ParseQueryString(Uri.Query).Get("fileList")?.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
        public string DownloadTo => HttpUtility.ParseQueryString(Uri.Query).Get("downloadTo");
        public string DisplayName => HttpUtility.ParseQueryString(Uri.Query).Get("displayName");
    }
}
