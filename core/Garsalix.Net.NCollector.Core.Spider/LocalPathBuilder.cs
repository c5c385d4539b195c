using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine;
using Garsalix.Utils;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// Chooses where a saved file goes: straight into the target folder with a flat folder
    /// structure, otherwise under a folder per host (with its port when not the default) and
    /// the address's path folders. A name that is taken gets a number ("a_1.png"); the run
    /// records' own file names count as taken.
    /// </summary>
    internal class LocalPathBuilder
    {
        private const int MaximumNameLength = 120;
        private readonly string _targetFolder;
        private readonly bool _flat;
        private readonly HashSet<string> _used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public LocalPathBuilder(string targetFolder, bool flat, IEnumerable<string> usedRelativePaths, IEnumerable<string> reservedNames)
        {
            _targetFolder = targetFolder;
            _flat = flat;
            _used.UnionWith(usedRelativePaths.Where(path => !string.IsNullOrEmpty(path)));
            _used.UnionWith(reservedNames);
        }

        /// <summary>
        /// A free path, relative to the target folder, for the address; pages (HTML content) end
        /// in .html and a name without extension, or with a page's, gets the content's one.
        /// </summary>
        public string Next(Uri uri, string contentExtension)
        {
            // Split before decoding, so an escaped "/" cannot add folders; "." and ".." name no folder.
            var segments = uri.AbsolutePath.Split('/').Select(segment => FileUtils.ToSafePath(Uri.UnescapeDataString(segment)))
                .Select(segment => segment == "." || segment == ".." ? "_" : segment).ToList();
            var name = segments.Last();
            name = name.Length == 0 ? "index" : name;
            var extension = Path.GetExtension(name);
            var stem = name.Substring(0, name.Length - extension.Length);
            if (uri.Query.Length > 1)
            {
                stem += "_" + FileUtils.ToSafePath(Uri.UnescapeDataString(uri.Query.Substring(1)));
            }
            if (contentExtension == ".html" && extension != ".html" && extension != ".htm")
            {
                extension += ".html";
            }
            else if (contentExtension != null && (extension.Length == 0 || CrawlRules.IsPageExtension(extension)))
            {
                extension = contentExtension;
            }
            stem = stem.Substring(0, Math.Min(stem.Length, MaximumNameLength));
            var folder = _flat ? string.Empty : Path.Combine(
                new[] { FileUtils.ToSafePath(uri.IsDefaultPort ? uri.Host : uri.Host + "_" + uri.Port) }
                    .Concat(segments.Take(segments.Count - 1).Where(segment => segment.Length > 0)).ToArray());
            var candidate = Path.Combine(folder, stem + extension);
            for (var number = 1; _used.Contains(candidate) || File.Exists(Path.Combine(_targetFolder, candidate)); number++)
            {
                candidate = Path.Combine(folder, stem + "_" + number + extension);
            }
            _used.Add(candidate);
            return candidate;
        }
    }
}
