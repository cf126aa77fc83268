using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// The search window: the items of the user's projects and My folder whose names hold every
    /// keyword (ignoring case and full-width/half-width forms).
    /// </summary>
    public partial class WebApi
    {
        /// <summary>
        /// {Keywords: [...]} -> {total_count, entries}: each found item with its volumes (none in
        /// the My folder) and the folders it is in, from its project's or My folder's top
        /// (path_collection).
        /// </summary>
        [Route("POST", "/search")]
        private object Search(Request r)
        {
            var keywords = (r.Body["Keywords"] as JArray ?? new JArray()).Values<string>().Where(k => !string.IsNullOrWhiteSpace(k)).ToArray();
            var home = HomeRel(r.User);
            var tops = ProjectsOf(r).Select(p => p.Name).Concat(new[] { home });
            var found = keywords.Length == 0 ? new JObject[0] : tops
                .SelectMany(top => new[] { top }.Concat(Directory.EnumerateFileSystemEntries(Full(top), "*", SearchOption.AllDirectories)
                    .Select(full => top + "/" + full.Substring(Full(top).Length + 1).Replace(Path.DirectorySeparatorChar, '/'))))
                .Where(rel => rel != home && keywords.All(k => CultureInfo.InvariantCulture.CompareInfo.IndexOf(
                    rel.Substring(rel.LastIndexOf('/') + 1), k, CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth) >= 0))
                .OrderBy(rel => rel, StringComparer.Ordinal)
                .Select(rel => SearchEntryJson(r, rel, home)).ToArray();
            return new { total_count = found.Length, entries = found };
        }

        private JObject SearchEntryJson(Request r, string rel, string home)
        {
            var project = rel.StartsWith(home + "/") ? null : ProjectOf(r.Data, rel);
            var top = project?.Name ?? home;
            var folders = new List<string>();
            for (var at = rel; at != top;)
                folders.Insert(0, at = at.Substring(0, at.LastIndexOf('/')));
            var item = ItemJson(r, rel);
            item["volumes"] = project == null ? new JArray() : new JArray(VolumeJson(r, project));
            item["path_collection"] = new JObject
            {
                ["total_count"] = folders.Count,
                ["entries"] = new JArray(folders.Select(folder =>
                {
                    var entry = ItemJson(r, folder);
                    return new JObject
                    {
                        ["type"] = "folder", ["id"] = entry["id"], ["name"] = entry["name"], ["modified_at"] = entry["modified_at"],
                        ["isVolume"] = folder == project?.Name, ["isArchive"] = folder == project?.Name && project.Archive,
                    };
                })),
            };
            return item;
        }
    }
}
