using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garsalix.Net.NCollector.Core.Spider;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;
using Xunit;

namespace NCollectorStudio.Tests
{
    using ProjectSchema = global::NCollectorStudio.ProjectSchema.v01.ProjectSchema;

    /// <summary>
    /// Real crawls of small sites served on 127.0.0.1, checked through the files written and
    /// the links and state recorded.
    /// </summary>
    public class SpiderTests : IDisposable
    {
        /// <summary>
        /// Base64 payloads that the sites serve as image bytes after Convert.FromBase64String;
        /// where a test checks dimensions, the aborted-link messages quote the sizes named in
        /// Jpeg30x20 and Gif60x150.
        /// </summary>
        private const string Png120x80 = "iVBORw0KGgoAAAANSUhEUgAAAHgAAABQCAYAAADSm7GJAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAANdJREFUeJzt0QEJwCAAAMG5cAYzk/1ciiE8dwkefsy1z0PWezuAfxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3CcwXEGxxkcZ3DcB3j6AxvSc5htAAAAAElFTkSuQmCC";
        private const string Png10x10 = "iVBORw0KGgoAAAANSUhEUgAAAAoAAAAKCAYAAACNMs+9AAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABhJREFUGJVjdGva8p+BCMBEjKJRhdRTCAADdgKPjN6fowAAAABJRU5ErkJggg==";
        private const string Jpeg30x20 = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wCDEAAoABwAHgAjAB4AGQAoACMAIQAjAC0AKwAoADAAPABkAEEAPAA3ADcAPAB7AFgAXQBJAGQAkQCAAJkAlgCPAIAAjACKAKAAtADmAMMAoACqANoArQCKAIwAyAERAMsA2gDuAPUBAgEEAQIAmwDBARsBLwEYAPoBLADmAP0BAgD4/9sAQwErLS08NTx2QUF2+KWMpfj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4+Pj4/8EAEQgAFAAeAwEiAAIRAQMRAf/EAB8AAAEFAQEBAQEBAAAAAAAAAAABAgMEBQYHCAkKC//EALUQAAIBAwMCBAMFBQQEAAABfQECAwAEEQUSITFBBhNRYQcicRQygZGhCCNCscEVUtHwJDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2drh4uPk5ebn6Onq8fLz9PX29/j5+v/EAB8BAAMBAQEBAQEBAQEAAAAAAAABAgMEBQYHCAkKC//EALURAAIBAgQEAwQHBQQEAAECdwABAgMRBAUhMQYSQVEHYXETIjKBCBRCkaGxwQkjM1LwFWJy0QoWJDThJfEXGBkaJicoKSo1Njc4OTpDREVGR0hJSlNUVVZXWFlaY2RlZmdoaWpzdHV2d3h5eoKDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uLj5OXm5+jp6vLz9PX29/j5+v/aAAwDAQACEQMRAD8AbRRRW5iFFFFABRRRQAUUUUAf/9k=";
        private const string Gif60x150 = "R0lGODdhPACWAIAAAECAsAAAACwAAAAAPACWAIBAgLAAAAACbISPqcvtD6OctNqLs968+w+G4kiW5omm6sq27gvH8kzX9o3n+s73/g8MCofEovGITCqXzKbzCY1Kp9Sq9YrNarfcrvcLDovH5LL5jE6r1+y2+w2Py+f0uv2Oz+v3/L7/DxgoOEhYaHiImNhVAAA7";
        private const string Gif80x60 = "R0lGODdhUAA8AIAAAECAsAAAACwAAAAAUAA8AIBAgLAAAAACS4SPqcvtD6OctNqLs968+w+G4kiW5omm6sq27gvH8kzX9o3n+s73/g8MCofEovGITCqXzKbzCY1Kp9Sq9YrNarfcrvcLDovH5PKsAAA7";
        /// <summary>
        /// Sent as every project's UserAgent; the robots.txt test has a group for the token before
        /// the slash, and the preview test registers its page with this header value.
        /// </summary>
        private const string Agent = "SpiderTests/1.0";

        /// <summary>
        /// Every TestSite created by Site(), disposed in Dispose so no server outlives the test.
        /// </summary>
        private readonly List<IDisposable> _sites = new List<IDisposable>();
        /// <summary>
        /// Target folders handed out by Project(); they live under the system temp path with a
        /// unique suffix.
        /// </summary>
        private readonly List<string> _folders = new List<string>();
        /// <summary>
        /// Project names, which are also the base names of the log files each run writes.
        /// </summary>
        private readonly List<string> _names = new List<string>();

        public void Dispose()
        {
            // Sites are disposed unconditionally, because each one was created and started by
            // Site().
            _sites.ForEach(site => site.Dispose());
            // Only existing folders are deleted, because a project that never ran may not have
            // created its folder; deletion is recursive, since runs write nested host folders.
            _folders.Where(Directory.Exists).ToList().ForEach(folder => Directory.Delete(folder, true));
            // Each project logs to its name plus ".log" in the log settings directory, and the
            // names are unique, so only logs from this test's projects are removed.
            _names.Select(name => Path.Combine(Garsalix.Utils.Log.SettingsDirectory, name + ".log")).Where(File.Exists).ToList().ForEach(File.Delete);
        }

        [Fact]
        public void LevelsExtensionLevelsLastLevelRuleAndLimits()
        {
            // The tree is index (level 1) → a1, a2 (level 2) → b1 (level 3); each page embeds one
            // PNG, so i1 is at level 2, i2 and i3 at level 3, and i4 at level 4.
            var site = Site();
            site.Add("/index.html", "text/html", Page("<a href='a1.html'></a><a href='a2.html'></a><img src='i1.png'>"));
            site.Add("/a1.html", "text/html", Page("<a href='b1.html'></a><img src='i2.png'>"));
            site.Add("/a2.html", "text/html", Page("<img src='i3.png'>"));
            site.Add("/b1.html", "text/html", Page("<img src='i4.png'>"));
            foreach (var name in new[] { "i1", "i2", "i3", "i4" })
            {
                site.Add("/" + name + ".png", "image/png", Convert.FromBase64String(Png10x10));
            }

            var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            project.LevelLimit = 2;
            project.DownloaderOptions.AddExtension(".png", "");
            // With LevelLimit 2, index, a1 and a2 are scanned and b1 is counted as not scanned; of
            // the images only i1 is within the limit, so it is the single file kept.
            var spider = Run(project);
            Assert.Equal(new[] { "i1.png" }, Saved(project));
            Assert.Equal(3, spider.TotalPagesScanned);
            Assert.Equal(1, spider.Statistics.PageNotScannedMaxLevelsReached);
            Assert.Equal(SessionLinkStatus.Scanned, Link(project, site.BaseUrl + "a1.html").Status);
            // The state file is written by the run itself; after a run that finished it reads
            // Idle, and its counters match the spider's own numbers.
            var state = new ProjectStateRepository(project.TargetFolder).Load();
            Assert.Equal(ProjectStatus.Idle, state.Status);
            Assert.Equal(3, state.DocumentsScanned);
            Assert.Equal(1, state.FilesDownloaded);
            // On a first run the session byte count and the all-time byte count must be equal,
            // since nothing came before.
            Assert.True(state.BytesDownloaded > 0 && state.TotalBytesDownloaded == state.BytesDownloaded);

            // The last-level rule: extensions on level Levels + 1 only, files past the level limit kept.
            project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            project.LevelLimit = 2;
            project.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions = true;
            // The level spec "3" matches only level Levels + 1, so i1 at level 2 is skipped, and
            // i4 is never found because b1 is not scanned.
            project.DownloaderOptions.AddExtension(".png", "3");
            Run(project);
            Assert.Equal(new[] { "i2.png", "i3.png" }, Saved(project));

            project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            // PageLimit 2 lets index and a1 be scanned and counts a2 as refused for the page
            // limit; DownloadLimit 1 stops after i1, even though i2 on a1 also matches.
            project.PageLimit = 2;
            project.DownloadLimit = 1;
            project.DownloaderOptions.AddExtension(".png", "");
            spider = Run(project);
            Assert.Equal(2, spider.TotalPagesScanned);
            Assert.Equal(1, spider.Statistics.PageNotScannedMaxPagesReached);
            Assert.Equal(new[] { "i1.png" }, Saved(project));
            Assert.Equal(ProjectStatus.Idle, new ProjectStateRepository(project.TargetFolder).Load().Status);
        }

        [Fact]
        public void DomainRulesWithAndWithoutEmbeddedResources()
        {
            // Two sites: the crawl starts on the first, and the second stands for a foreign host
            // whose pages and image are linked from the start page.
            var site = Site();
            var other = Site();
            other.Add("/other.html", "text/html", Page("<a href='/beyond.html'></a>"));
            other.Add("/beyond.html", "text/html", Page(""));
            other.Add("/ext.png", "image/png", Convert.FromBase64String(Png10x10));
            // From index: /inc/p.html and /exc/q.html at level 2, a foreign page, a foreign image,
            // and a local image under /exc; p.html then links /exc/deep.html at level 3.
            site.Add("/index.html", "text/html", Page("<a href='/inc/p.html'></a><a href='/exc/q.html'></a><a href='" + other.BaseUrl + "other.html'></a>"
                + "<img src='" + other.BaseUrl + "ext.png'><img src='/exc/local.png'>"));
            site.Add("/inc/p.html", "text/html", Page("<a href='/exc/deep.html'></a>"));
            site.Add("/exc/q.html", "text/html", Page(""));
            site.Add("/exc/deep.html", "text/html", Page(""));
            site.Add("/exc/local.png", "image/png", Convert.FromBase64String(Png10x10));

            // Each pass runs the same rules, first with embedded resources exempt from them, then
            // with the rules applied to them as well.
            foreach (var embedded in new[] { false, true })
            {
                var project = Project(SchemaProjectType.Mirror, site.BaseUrl + "index.html");
                var authority = new Uri(site.BaseUrl).Authority;
                project.AddDomainRestriction(new DomainRestriction(authority) { EnabledForEmbedded = embedded });
                project.AddDomainRestriction(new DomainRestriction(authority + "/exc/*") { IncludeExclude = IncludeExclude.Exclude, EnabledForEmbedded = embedded, Level = LevelRange.Parse("2") });
                var spider = Run(project);
                // Without embedded rules, q.html and the foreign page are the two links ignored,
                // and both images are saved; with them, the foreign image and /exc/local.png are
                // ignored too, giving 4.
                var expected = embedded
                    ? new[] { "deep.html", "index.html", "p.html" }
                    : new[] { "deep.html", "ext.png", "index.html", "local.png", "p.html" };
                Assert.Equal(expected, Saved(project));
                Assert.Equal(embedded ? 4 : 2, spider.Statistics.LinksIgnoredDomainRestrictions);
            }

            // A wanted page on another host is saved with the last-level rule, but not scanned.
            var rip = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            rip.AddDomainRestriction(new DomainRestriction(new Uri(site.BaseUrl).Authority));
            rip.DownloaderOptions.AddExtension(".html", "");
            rip.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions = true;
            Run(rip);
            Assert.Contains("other.html", Saved(rip));
            Assert.DoesNotContain("/beyond.html", other.Requests);
        }

        [Fact]
        public void MirroredAndFlatFoldersWithLinksRewrittenToLocalCopies()
        {
            var site = Site();
            // The start page mixes absolute and relative links, a stylesheet, a frame, an inline
            // script, an image whose path hides encoded slashes and dots, a query-string image,
            // and a page whose last segment contains a dot.
            site.Add("/index.html", "text/html", Page("<a href='" + site.BaseUrl + "sub/page.html'>p</a><img src='" + site.BaseUrl + "img/a.png'><img src='sub/a.png'>"
                + "<link rel='stylesheet' href='css/s.css'><iframe src='/frame.html'></iframe><script>var x = 1;</script><img src='/a%2F..%2F..%2F..%2Fout.png'>"
                + "<img src='/pic.php?id=3'><a href='/users/john.doe'></a>"));
            site.Add("/sub/page.html", "text/html", Page("<img src='../img/a.png'><a href='/sub/next.html'>n</a>"));
            site.Add("/sub/next.html", "text/html", Page(""));
            site.Add("/frame.html", "text/html", Page(""));
            site.Add("/css/s.css", "text/css", "body { background: url(/img/bg.gif) }");
            site.Add("/img/a.png", "image/png", Convert.FromBase64String(Png10x10));
            site.Add("/sub/a.png", "image/png", Convert.FromBase64String(Png120x80));
            site.Add("/img/bg.gif", "image/gif", Convert.FromBase64String(Gif80x60));
            site.Add("/out.png", "image/png", Convert.FromBase64String(Png10x10));
            site.Add("/pic.php?id=3", "image/png", Convert.FromBase64String(Png10x10));
            site.Add("/users/john.doe", "text/html", Page(""));

            // OfflineBrowse with LevelLimit 2 and CSS parsing: pages are stored under a folder
            // named after host and port, with links rewritten to paths relative to each saved
            // file.
            var project = Project(SchemaProjectType.OfflineBrowse, site.BaseUrl + "index.html");
            project.LevelLimit = 2;
            project.ParserOptions.Css.Parse = true;
            project.ParserOptions.Html.IgnoreFrameLinks = true;
            project.TranslatorOptions.Html.Translate = true;
            project.TranslatorOptions.Css.Translate = true;
            project.TranslatorOptions.Html.RemoveJavascript = true;
            Run(project);
            var root = Path.Combine(project.TargetFolder, "127.0.0.1_" + new Uri(site.BaseUrl).Port);
            var index = File.ReadAllText(Path.Combine(root, "index.html"));
            // Quotes are normalised before matching, because the test does not depend on which
            // quote character the rewriter writes.
            Assert.Contains("href=\"sub/page.html\"", index.Replace('\'', '"'));
            Assert.Contains("src=\"img/a.png\"", index.Replace('\'', '"'));
            Assert.DoesNotContain("<script", index);
            var page = File.ReadAllText(Path.Combine(root, "sub", "page.html"));
            // next.html is at level 3, past the limit, so the rewritten page points to the
            // absolute address on the site, while the saved image stays relative.
            Assert.Contains("'../img/a.png'", page);
            Assert.Contains("'" + site.BaseUrl + "sub/next.html'", page);
            // CSS translation turns the root-relative /img/bg.gif into ../img/bg.gif, relative to
            // the css folder the stylesheet is saved in.
            Assert.Equal("body { background: url(../img/bg.gif) }", File.ReadAllText(Path.Combine(root, "css", "s.css")));
            Assert.True(File.Exists(Path.Combine(root, "sub", "a.png")));
            // The encoded path is stored as a single file directly in the host folder, with its
            // slashes turned into underscores, rather than resolved upward out of the target
            // folder.
            Assert.True(File.Exists(Path.Combine(root, "a_.._.._.._out.png")));
            // IgnoreFrameLinks is on here, so the frame page is never requested.
            Assert.DoesNotContain("/frame.html", site.Requests);
            using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                // The first level-1 record is the start page, and its LocalFullPath is absolute,
                // inside the host folder.
                Assert.Equal(Path.Combine(root, "index.html"), links.LoadForLevel(1).First().LocalFullPath);
            }

            project = Project(SchemaProjectType.Mirror, site.BaseUrl + "index.html");
            project.LevelLimit = 2;
            // The flat layout drops host and subfolders: both a.png files compete for one name,
            // the second gets "_1", the query becomes part of the file name, and the page under
            // /users is saved with ".html".
            project.DownloaderOptions.FlatFolderStructure = true;
            project.TranslatorOptions.Html.Translate = true;
            Run(project);
            var files = Directory.GetFiles(project.TargetFolder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
            // bg.gif is missing because CSS parsing is off in this project, and frame.html is
            // present because frame links are not ignored; the two repository files sit alongside.
            Assert.Equal(new[] { "a.png", "a_.._.._.._out.png", "a_1.png", "frame.html", "index.html", "john.doe.html", "page.html", "pic_id=3.png",
                ProjectStateRepository.FileName, "s.css", SessionLinkRepository.FileName }, files);
            index = File.ReadAllText(Path.Combine(project.TargetFolder, "index.html")).Replace('\'', '"');
            Assert.Contains("href=\"page.html\"", index);
            Assert.Contains("src=\"a.png\"", index);
            Assert.Contains("src=\"a_1.png\"", index);
            // RemoveJavascript is not set in this project, so the inline script survives
            // translation.
            Assert.Contains("<script", index);

            // The single-page preset still saves the page's frames.
            project = Project(SchemaProjectType.OfflineBrowse, site.BaseUrl + "index.html");
            // Level and page limits of 1 still bring in the frame, so frames are stored with their
            // page rather than counted as another level.
            project.LevelLimit = project.PageLimit = 1;
            Run(project);
            Assert.Contains("frame.html", Saved(project));
        }

        [Fact]
        public void PreviewModeRecordsFilesWithoutSavingThemAndSendsTheUserAgent()
        {
            var site = Site();
            // The page is registered with the User-Agent header the project sends, the same Agent
            // value.
            site.Add("/index.html", "text/html", Page("<img src='a.png'><a href='b.png'></a>"), "User-Agent", Agent);
            site.Add("/a.png", "image/png", Convert.FromBase64String(Png10x10));

            var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            // Preview records what would be downloaded without fetching it: both the embedded
            // a.png and the linked b.png count as downloaded files and are stored with Preview
            // status.
            project.PreviewMode = true;
            project.DownloaderOptions.AddExtension(".png", "");
            var spider = Run(project);
            Assert.Equal(2, spider.Statistics.DownloadedFiles);
            using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                Assert.Equal(new[] { site.BaseUrl + "a.png", site.BaseUrl + "b.png" }, links.LoadWithStatus(SessionLinkStatus.Preview).Select(link => link.RequestUri));
                Assert.Equal(SessionLinkStatus.Scanned, links.Find(site.BaseUrl + "index.html").Status);
            }
            // The preview image is never requested, and the folder holds only the state and link
            // stores, so no content file was written.
            Assert.DoesNotContain("/a.png", site.Requests);
            Assert.Equal(new[] { ProjectStateRepository.FileName, SessionLinkRepository.FileName }, Directory.GetFiles(project.TargetFolder).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void StoppedRunIsResumedWithoutFetchingSavedFilesAgain()
        {
            var site = Site();
            site.Add("/index.html", "text/html", Page("<img src='1.png'><img src='2.png'><img src='3.png'><img src='4.png'>"));
            foreach (var name in new[] { "1", "2", "3", "4" })
            {
                site.Add("/" + name + ".png", "image/png", Convert.FromBase64String(Png10x10));
            }
            var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            project.DownloaderOptions.AddExtension(".png", "");

            // Built by hand rather than through Run(), so handlers can be attached before the
            // crawl starts.
            var spider = new WebripperSpider(project);
            var completed = false;
            spider.RunCompleted += (sender, args) => completed = true;
            // Stops the run from inside a statistics change, once the second file has been
            // counted; Run then returns with the run flagged stopped, and RunCompleted is still
            // raised.
            spider.Statistics.PropertyChanged += (sender, args) =>
            {
                if (spider.Statistics.DownloadedFiles == 2)
                {
                    spider.Stop();
                }
            };
            spider.Run();
            Assert.True(completed && spider.IsStopped && !spider.IsRunning);
            Assert.Equal(new[] { "1.png", "2.png" }, Saved(project));
            // A stopped run leaves the state at Running, and that state is what makes the next run
            // on the same folder resume.
            Assert.Equal(ProjectStatus.Running, new ProjectStateRepository(project.TargetFolder).Load().Status);

            // On resume the two saved files are counted as already cached and not fetched again;
            // only 3.png and 4.png are new, and /1.png appears once in the request log across both
            // runs.
            spider = Run(project);
            Assert.Equal(2, spider.FilesAlreadyInCache);
            Assert.Equal(2, spider.Statistics.DownloadedFiles);
            Assert.Equal(new[] { "1.png", "2.png", "3.png", "4.png" }, Saved(project));
            Assert.Equal(1, site.Requests.Count(request => request == "/1.png"));
            var state = new ProjectStateRepository(project.TargetFolder).Load();
            // FilesDownloaded in the state covers both runs, 2 + 2 = 4, and the finished run sets
            // the status back to Idle.
            Assert.True(state.Status == ProjectStatus.Idle && state.FilesDownloaded == 4);
            var log = File.ReadAllText(Path.Combine(Garsalix.Utils.Log.SettingsDirectory, project.Name + ".log"));
            Assert.Contains("Resuming", log);

            // A preview run keeps the records of the files already saved.
            project.PreviewMode = true;
            Assert.Equal(4, Run(project).FilesAlreadyInCache);
            Assert.Equal(new[] { "1.png", "2.png", "3.png", "4.png" }, Saved(project));
        }

        [Fact]
        public void KeywordAndHtmlFiltersChooseTheLinks()
        {
            var site = Site();
            // The main div links a cats page, a dogs page and a thumb image, while the ads div
            // holds an image outside it.
            site.Add("/index.html", "text/html", Page("<div id='main'><a href='/cats/p1.html'></a><a href='/dogs/p2.html'></a><img src='/img/z.png?size=thumb'></div>"
                + "<div id='ads'><img src='/img/ad.png'></div>"));
            site.Add("/cats/p1.html", "text/html", Page("<img src='/img/x.png?size=thumb'><img src='/img/y.png?size=full'>"));
            site.Add("/dogs/p2.html", "text/html", Page("<img src='/img/w.png'>"));
            foreach (var name in new[] { "z", "ad", "x", "y", "w" })
            {
                site.Add("/img/" + name + ".png", "image/png", Convert.FromBase64String(Png10x10));
            }

            var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            project.LevelLimit = 2;
            project.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions = true;
            project.DownloaderOptions.AddExtension(".png", "");
            // The include filter on path applies to pages at level 2 only, so p1 under /cats/ is
            // scanned and p2 under /dogs/ is refused, and w.png on p2 is never reached.
            project.AddKeywordFilter(new KeywordFilter { Keyword = "^/cats/", UrlFragment = UrlFragment.Path, FilterMode = UrlMode.Page, LevelRange = LevelRange.Parse("2") });
            // The exclude filter on query applies to files at level 3 only: x.png?size=thumb on p1
            // is refused, while z.png?size=thumb on the start page, at level 2, is kept.
            project.AddKeywordFilter(new KeywordFilter { Keyword = "thumb", IncludeExclude = IncludeExclude.Exclude, UrlFragment = UrlFragment.Query, FilterMode = UrlMode.File, LevelRange = LevelRange.Parse("3") });
            // The HTML filter limits parsing of level-1 pages to the main div, so the ads image is
            // never requested and is not counted as a keyword refusal.
            project.AddHtmlFilter(new HtmlFilter("//div[@id='main']", "1", HtmlFilterTarget.ProcessParsing));
            var spider = Run(project);
            // Addresses are compared instead of file names, because the query is what tells the
            // kept images apart.
            Assert.Equal(new[] { site.BaseUrl + "img/y.png?size=full", site.BaseUrl + "img/z.png?size=thumb" }, Saved(project, true));
            // The two keyword refusals are p2.html and x.png?size=thumb.
            Assert.Equal(2, spider.Statistics.LinksNotMatchingKeywordRule);
            Assert.DoesNotContain("/img/ad.png", site.Requests);
        }

        [Fact]
        public void LinksInCssStylesScriptsAndFeedsAreFollowedOnlyWithTheirOption()
        {
            var site = Site();
            // Six sources hide one image each: a linked stylesheet, a style block, an inline
            // script, a script file, an RSS feed and a javascript: link.
            site.Add("/index.html", "text/html", Page("<link rel='stylesheet' href='/s.css'><style>div { background: url(/from-style.png) }</style>"
                + "<script>var pic = \"/from-script.png\";</script><script src='/app.js'></script>"
                + "<link rel='alternate' type='application/rss+xml' href='/feed.rss'><a href=\"javascript:show('/from-jslink.png')\">x</a>"));
            // The CSS url is relative, so it resolves against /s.css to /from-css.png.
            site.Add("/s.css", "text/css", "body { background: url('from-css.png') }");
            site.Add("/app.js", "application/javascript", "load('/from-jsfile.png');");
            site.Add("/feed.rss", "application/rss+xml", "<rss><channel><item><link>" + site.BaseUrl + "from-feed.png</link></item></channel></rss>");
            var names = new[] { "from-css.png", "from-feed.png", "from-jsfile.png", "from-jslink.png", "from-script.png", "from-style.png" };
            foreach (var name in names)
            {
                site.Add("/" + name, "image/png", Convert.FromBase64String(Png10x10));
            }

            // One option at a time, in the order of the names; with none, nothing is found.
            var options = new Action<ProjectSchema>[]
            {
                p => p.ParserOptions.Css.Parse = true,
                p => p.ParserOptions.Rss.Parse = true,
                p => p.ParserOptions.Javascript.Parse = true,
                p => p.ParserOptions.Html.IgnoreScriptLinks = false,
                p => p.ParserOptions.Html.ParseEmbeddedJavascript = true,
                p => p.ParserOptions.Html.ParseEmbeddedCss = true,
                p => { }
            };
            // Script links are switched off first so each case starts from nothing; case i then
            // enables one source and must save exactly names[i], and in the final no-op case
            // Skip(6).Take(1) is empty, so nothing is saved.
            for (var i = 0; i < options.Length; i++)
            {
                var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
                project.DownloaderOptions.AddExtension(".png", "");
                project.ParserOptions.Html.IgnoreScriptLinks = true;
                options[i](project);
                Run(project);
                Assert.Equal(names.Skip(i).Take(1), Saved(project));
            }
        }

        [Fact]
        public void SizeAndImageDimensionRestrictionsAbortFilesOutsideThem()
        {
            var site = Site();
            // Six files of different sizes and types; the zip is 5000 zero bytes, which is above
            // the size limit set below.
            site.Add("/index.html", "text/html", Page("<img src='big.png'><img src='small.png'><img src='small.jpg'><img src='tall.gif'><img src='wide.gif'><a href='archive.zip'></a>"));
            site.Add("/big.png", "image/png", Convert.FromBase64String(Png120x80));
            site.Add("/small.png", "image/png", Convert.FromBase64String(Png10x10));
            site.Add("/small.jpg", "image/jpeg", Convert.FromBase64String(Jpeg30x20));
            site.Add("/tall.gif", "image/gif", Convert.FromBase64String(Gif60x150));
            site.Add("/wide.gif", "image/gif", Convert.FromBase64String(Gif80x60));
            site.Add("/archive.zip", "application/zip", new byte[5000]);

            // A Dynamic project with all four extensions listed, so any file left out is left out
            // by the restrictions alone.
            var project = Project(SchemaProjectType.Dynamic, site.BaseUrl + "index.html");
            foreach (var extension in new[] { ".png", ".jpg", ".gif", ".zip" })
            {
                project.DownloaderOptions.AddExtension(extension, "");
            }
            // Only the upper size bound is set: 4000 bytes, which rejects the 5000-byte archive.
            project.SetSizeRestriction(null, 4000);
            project.SetImageDimensionRestriction(50, null, null, 100);
            var spider = Run(project);
            // Four files are refused, and refusals are stored as Aborted, not dropped, with a
            // reason text naming the limit or the measured size.
            Assert.Equal(new[] { "big.png", "wide.gif" }, Saved(project));
            Assert.Equal(4, spider.Statistics.FilesNotKeptByRestrictions);
            using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                // Keys are the paths after the base address, such as "small.png", so the check
                // does not depend on the port.
                var aborted = links.LoadWithStatus(SessionLinkStatus.Aborted).ToDictionary(link => link.RequestUri.Substring(site.BaseUrl.Length), link => link.StatusText);
                Assert.Equal(new[] { "archive.zip", "small.jpg", "small.png", "tall.gif" }, aborted.Keys.OrderBy(name => name));
                Assert.Contains("maximum size of 4000 bytes", aborted["archive.zip"]);
                Assert.Contains("30x20 pixels", aborted["small.jpg"]);
                Assert.Contains("60x150 pixels", aborted["tall.gif"]);
            }
        }

        [Fact]
        public void RobotsTxtRulesForEveryAgentAndForTheProjectsAgentAreHonoured()
        {
            var site = Site();
            // Three groups: one for all agents, one whose name matches the project's agent token,
            // and one for an unrelated bot whose blanket Disallow must not apply here.
            site.Add("/robots.txt", "text/plain", "User-agent: *\nDisallow: /private/\n\nUser-agent: SpiderTests\nDisallow: /agent-only/\n\nUser-agent: OtherBot\nDisallow: /\n");
            var other = Site();
            other.Add("/robots.txt", "text/plain", "User-agent: *\nDisallow:\n");
            site.Add("/index.html", "text/html", Page("<img src='/private/a.png'><img src='/agent-only/b.png'><img src='/public/c.png'>"
                + "<a href='" + other.BaseUrl + "d.png'></a>"));
            foreach (var path in new[] { "/private/a.png", "/agent-only/b.png", "/public/c.png" })
            {
                site.Add(path, "image/png", Convert.FromBase64String(Png10x10));
            }

            var project = Project(SchemaProjectType.FileRip, site.BaseUrl + "index.html");
            project.DownloaderOptions.UseRobotsTxt = true;
            project.DownloaderOptions.AddExtension(".png", "");
            // Only the start host is admitted, so the link to the second site is refused before
            // its robots.txt is consulted.
            project.AddDomainRestriction(new DomainRestriction(new Uri(site.BaseUrl).Authority));
            var spider = Run(project);
            Assert.Equal(new[] { "c.png" }, Saved(project));
            // /private/ is refused by the group for all agents and /agent-only/ by the matching
            // group, giving two refusals, while /public/c.png is saved.
            Assert.Equal(2, spider.Statistics.LinksNotAllowedByRobot);
            Assert.DoesNotContain("/private/a.png", site.Requests);
            // The project's own rules come first: the excluded host's robots.txt is not asked.
            Assert.Equal(1, spider.Statistics.LinksIgnoredDomainRestrictions);
            // The second site received no request at all, not even for robots.txt, because domain
            // rules are checked before robots rules.
            Assert.Empty(other.Requests);
        }

        [Fact]
        public void StartAddressesSendTheirCredentialsOrCookie()
        {
            var basic = Site();
            var cookie = Site();
            // The page is registered with the Authorization header built by Basic encoding of the
            // same user and password the project is given below.
            basic.Add("/index.html", "text/html", Page("<img src='a.png'><a href='missing.html'></a>"), "Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:secret")));
            basic.Add("/a.png", "image/png", Convert.FromBase64String(Png10x10));
            // The project's cookie string holds one more pair than the session cookie the page is
            // registered with.
            cookie.Add("/index.html", "text/html", Page("<img src='b.png'>"), "Cookie", "session=abc");
            cookie.Add("/b.png", "image/png", Convert.FromBase64String(Png10x10));

            // No start address is passed here; both are added with their own authentication.
            var project = Project(SchemaProjectType.FileRip);
            project.AddUrl(basic.BaseUrl + "index.html", new HttpAuthentication("user", "secret"));
            project.AddUrl(cookie.BaseUrl + "index.html", new CookieAuthentication("session=abc; theme=dark"));
            project.DownloaderOptions.AddExtension(".png", "");
            var spider = Run(project);
            Assert.Equal(2, spider.TotalPagesScanned);
            Assert.Equal(new[] { "a.png", "b.png" }, Saved(project));
            // missing.html is not registered on the site, so it is the one failed download, and
            // its status text keeps the HTTP status line.
            Assert.Equal(1, spider.FailedLinkDownloads);
            Assert.Equal("404 Not Found", Link(project, basic.BaseUrl + "missing.html").StatusText);
        }

        /// <summary>
        /// Registers every site for disposal, so a test never has to stop servers itself.
        /// </summary>
        private TestSite Site()
        {
            var site = new TestSite();
            _sites.Add(site);
            return site;
        }

        /// <summary>
        /// Each call gets a fresh temp folder and a unique name, so projects never share link
        /// stores, state files or logs, and a test can run several projects in turn; the params
        /// addresses become start URLs, and none is allowed.
        /// </summary>
        private ProjectSchema Project(SchemaProjectType type, params string[] urls)
        {
            var folder = Path.Combine(Path.GetTempPath(), "SpiderTests-" + Guid.NewGuid().ToString("N"));
            _folders.Add(folder);
            var project = new ProjectSchema { Name = "SpiderTests " + Guid.NewGuid().ToString("N"), TargetFolder = folder, ProjectType = type, UserAgent = Agent };
            _names.Add(project.Name);
            urls.ToList().ForEach(project.AddUrl);
            return project;
        }

        /// <summary>
        /// Runs the crawl to completion on the calling thread and returns the spider so its
        /// counters can be read afterwards.
        /// </summary>
        private static WebripperSpider Run(ProjectSchema project)
        {
            var spider = new WebripperSpider(project);
            spider.Run();
            return spider;
        }

        /// <summary>
        /// Wraps a body fragment in a minimal HTML document with a title, which is what every test
        /// page is served as.
        /// </summary>
        private static string Page(string body)
        {
            return "<html><head><title>t</title></head><body>" + body + "</body></html>";
        }

        /// <summary>
        /// The file names (or addresses) of the links saved, each checked to be on disk, sorted.
        /// </summary>
        private static string[] Saved(ProjectSchema project, bool addresses = false)
        {
            // Only Success records count as saved; each one must also exist on disk under
            // TargetFolder at its LocalRelativePath.
            using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                var saved = links.LoadWithStatus(SessionLinkStatus.Success);
                Assert.All(saved, link => Assert.True(File.Exists(Path.Combine(project.TargetFolder, link.LocalRelativePath))));
                // Names come from the URL path, so queries are dropped; ordinal sorting means the
                // expected arrays in the tests are written in ordinal order, with digits before
                // letters.
                return saved.Select(link => addresses ? link.RequestUri : Path.GetFileName(new Uri(link.RequestUri).AbsolutePath)).OrderBy(name => name, StringComparer.Ordinal).ToArray();
            }
        }

        private static SessionLink Link(ProjectSchema project, string address)
        {
            // Opens the store read-only and closes it again, so the record returned stays readable
            // after the store is disposed.
            using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                return links.Find(address);
            }
        }
    }
}
