using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Garsalix.Net.NCollector.ConfigurationRepository;
using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.Core.Import
{
    /// <summary>
    /// Converts project files of an older or another program's format. Their layout is not known,
    /// so only what any such file plainly holds is read: its web addresses and its file name.
    /// </summary>
    public static class VersionTwoSchemaImporter
    {
        /// <summary>
        /// The user agent of a new file-rip project (the Chrome agent the studio's presets choose).
        /// </summary>
        private const string ChromeUserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/536.11 (KHTML, like Gecko) Chrome/20.0.1132.57 Safari/536.11";

        private static readonly Regex _addressRegex = new Regex(@"(?<!xmlns(:\w+)?\s*=\s*[""'])https?://[^\s""'<>]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Builds a file-rip project named after the file, with every distinct http/https address
        /// of the file as a start address, in order, and the defaults of a new file-rip project.
        /// Returns null when the file holds no address. With save true the project is written over
        /// the file in the current format.
        /// </summary>
        public static ProjectSchema Convert(string path, bool save)
        {
            var addresses = _addressRegex.Matches(File.ReadAllText(path)).Cast<Match>()
                // Addresses inside XML keep their entities (&amp;) in the raw text; an address that
                // ends a sentence loses the full stop, one in parentheses the closing parenthesis.
                .Select(match => WebUtility.HtmlDecode(match.Value).TrimEnd('.', ',', ';'))
                .Select(address => address.IndexOf('(') < 0 ? address.TrimEnd(')') : address)
                .Where(address => Uri.TryCreate(address, UriKind.Absolute, out _))
                .Distinct()
                .ToList();
            if (addresses.Count == 0)
            {
                return null;
            }

            var project = new ProjectSchema();
            project.ProjectType = SchemaProjectType.FileRip;
            project.Name = Path.GetFileNameWithoutExtension(path);
            project.TargetFolder = Path.Combine(WebripperConfiguration.Instance.DownloadsFolder, project.Name);
            project.LevelLimit = 2;
            project.UserAgent = ChromeUserAgent;
            project.DownloaderOptions.FlatFolderStructure = true;
            project.ParserOptions.Html.IgnoreFrameLinks = true;
            project.ParserOptions.Html.IgnoreScriptLinks = true;
            project.TranslatorOptions.Html.RemoveFrames = true;
            project.TranslatorOptions.Html.Translate = true;
            project.TranslatorOptions.Css.Translate = true;
            foreach (var address in addresses)
            {
                project.AddUrl(address);
            }

            if (save)
            {
                project.Save(path);
            }
            return project;
        }
    }
}
