/*
 * Exercises the project schema, the link and state repositories, the configuration and small
 * utilities, each against a throwaway folder under the temp path. Every test class derives from
 * CoreTestsBase. xUnit builds a new class instance for each test, so each test gets its own unique
 * Folder, and Dispose removes it afterwards. Some tests create Folder themselves, some leave that
 * to the code under test, and one asserts that it stays absent. The project tests round-trip one
 * fully populated project through Save and LoadAsync. The repository tests write with one instance
 * and read back through another opened read-only.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils;
using Garsalix.Utils.Security;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;
using Xunit;

namespace NCollectorStudio.Tests
{
    using ProjectSchema = NCollectorStudio.ProjectSchema.v01.ProjectSchema;

    /// <summary>
    /// xUnit calls Dispose after every test, so whatever a test writes under Folder is removed
    /// before the next test starts.
    /// </summary>
    public abstract class CoreTestsBase : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives a name unique to each instance. The folder itself is not
        /// created here.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Several tests never create the folder, and Directory.Delete throws on a missing
            // path. The true argument removes everything beneath it.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }

    public class CoreTestsProjectSchema : CoreTestsBase
    {
        /// <summary>
        /// Each row saves one member and then checks two things: that the written ProjectType
        /// element holds writtenName, and that the loaded value compares equal to alias.
        /// </summary>
        [Theory]
        [InlineData(SchemaProjectType.DOWNLOADER, SchemaProjectType.Rip, "FileRip")]
        [InlineData(SchemaProjectType.MIRROR, SchemaProjectType.Mirror, "Mirror")]
        [InlineData(SchemaProjectType.ReportBrowse, SchemaProjectType.OFFLINE, "OfflineBrowse")]
        [InlineData(SchemaProjectType.SEARCH, SchemaProjectType.Dynamic, "Dynamic")]
        [InlineData(SchemaProjectType.SEARCHPROVIDER, SchemaProjectType.Fixed, "Fixed")]
        public async Task EverySettingIsSavedAndLoadedBackUnderOneName(SchemaProjectType saved, SchemaProjectType alias, string writtenName)
        {
            // Every scalar gets a value that differs from its default, so a property dropped by
            // Save or LoadAsync shows up as a mismatch below.
            var project = new ProjectSchema { Name = "Site", TargetFolder = Folder, ProjectType = saved, UserAgent = "Agent/1.0", ProviderName = "Provider", PreviewMode = true, SafeMode = true, LevelLimit = 3, PageLimit = 50, DownloadLimit = 20 };
            // One URL per authentication kind. They are checked by index after loading, so the
            // order of Urls must survive the round trip.
            project.AddUrl("http://www.example.com/", new CookieAuthentication("a=1; b=2"));
            project.AddUrl("http://example.org/", new HttpAuthentication("user", "secret"));
            project.AddDomainRestriction(new DomainRestriction("*.example.com") { IncludeExclude = IncludeExclude.Exclude, EnabledForEmbedded = true, Level = LevelRange.Parse("1-2") });
            // The level text "2,4-5" is later checked only through Contains(4), which lies inside
            // the 4-5 span.
            project.DownloaderOptions.AddExtension(".jpg", "2,4-5");
            project.AddKeywordFilter(new KeywordFilter { Keyword = "cat[s]?", IncludeExclude = IncludeExclude.Exclude, FilterMode = UrlMode.File, UrlFragment = UrlFragment.Path, LevelRange = LevelRange.Parse("3") });
            project.AddHtmlFilter(new HtmlFilter("//div[@id='main']", "1", HtmlFilterTarget.ProcessParsing));
            // Two values under the same key. GetParameters must return both, in the order they
            // were added.
            project.AddParameter("[SEARCHQUERY]", "cats");
            project.AddParameter("[SEARCHQUERY]", "dogs");
            project.SetSizeRestriction(2048, 4096);
            // The null leaves the maximum width unset, so the expected Dump text has no maximum on
            // the width line. The width and height lines are joined by "\n".
            project.SetImageDimensionRestriction(300, 200, null, 900);
            // The chained assignment sets both options to true.
            project.DownloaderOptions.FlatFolderStructure = project.DownloaderOptions.UseRobotsTxt = true;
            project.ParserOptions.Html.IgnoreFrameLinks = project.ParserOptions.Css.Parse = true;
            project.TranslatorOptions.Html.RemoveJavascript = project.TranslatorOptions.Rss.Translate = true;
            var path = Path.Combine(Folder, "site.wrp");
            project.Save(path);

            var loaded = await ProjectSchema.LoadAsync(path);

            // The raw file is read to check the written element name, which the enum comparison on
            // the loaded value cannot show.
            Assert.Contains("<ProjectType>" + writtenName + "</ProjectType>", File.ReadAllText(path));
            Assert.Equal(alias, loaded.ProjectType);
            Assert.Equal(path, loaded.ProjectFilename);
            // The scalars are compared as one array so a single assertion covers them all. The
            // boxed literals must have the same types as the properties for object equality to
            // hold.
            Assert.Equal(new object[] { "Site", Folder, "Agent/1.0", "Provider", true, true, 3, 50, 20 },
                new object[] { loaded.Name, loaded.TargetFolder, loaded.UserAgent, loaded.ProviderName, loaded.PreviewMode, loaded.SafeMode, loaded.LevelLimit, loaded.PageLimit, loaded.DownloadLimit });
            Assert.Equal("a=1; b=2", loaded.Urls[0].CookieAuthentication.CookieString);
            Assert.Equal("secret", loaded.Urls[1].HttpAuthentication.Password);
            var domain = loaded.DomainRestrictions.Single();
            Assert.Equal(new object[] { "*.example.com", IncludeExclude.Exclude, true, "1-2" }, new object[] { domain.UriExpression, domain.IncludeExclude, domain.EnabledForEmbedded, domain.Level.OriginalInput });
            Assert.True(loaded.DownloaderOptions.Extensions.Single().Level.Contains(4));
            var keyword = loaded.KeywordFilters.Single();
            Assert.Equal(new object[] { "cat[s]?", IncludeExclude.Exclude, UrlMode.File, UrlFragment.Path, "3" }, new object[] { keyword.Keyword, keyword.IncludeExclude, keyword.FilterMode, keyword.UrlFragment, keyword.LevelRange.OriginalInput });
            Assert.Equal("//div[@id='main']", loaded.HtmlFilters.Single().XPath);
            Assert.Equal(new[] { "cats", "dogs" }, loaded.GetParameters("[SEARCHQUERY]").Select(p => p.Value));
            Assert.Equal("Minimum size: 2048 bytes, maximum size: 4096 bytes", loaded.DownloaderOptions.SizeRestriction.Dump());
            Assert.Equal("Minimum width: 300 pixels\nMinimum height: 200 pixels, maximum height: 900 pixels", loaded.DownloaderOptions.ImageDimensionRestriction.Dump());
            // Each of these three lines also checks one option that was never set, so loading must
            // not switch options on.
            Assert.True(loaded.DownloaderOptions.FlatFolderStructure && loaded.DownloaderOptions.UseRobotsTxt && !loaded.DownloaderOptions.UseInlineBrowserDownloader);
            Assert.True(loaded.ParserOptions.Html.IgnoreFrameLinks && loaded.ParserOptions.Css.Parse && !loaded.ParserOptions.Rss.Parse);
            Assert.True(loaded.TranslatorOptions.Html.RemoveJavascript && loaded.TranslatorOptions.Rss.Translate && !loaded.TranslatorOptions.Css.Translate);
        }

        [Fact]
        public async Task FileThatIsNotAProjectLoadsAsNull()
        {
            // Both files carry the project extension but hold no project. LoadAsync must return
            // null for each rather than throw.
            Directory.CreateDirectory(Folder);
            var html = Path.Combine(Folder, "page.wrp");
            var text = Path.Combine(Folder, "text.wrp");
            File.WriteAllText(html, "<html><body>not a project</body></html>");
            File.WriteAllText(text, "version two, or anything else");

            Assert.Null(await ProjectSchema.LoadAsync(html));
            Assert.Null(await ProjectSchema.LoadAsync(text));
        }

        [Fact]
        public void LevelRangeHoldsItsLevels()
        {
            var range = LevelRange.Parse("2,4-5");

            Assert.Equal("2,4-5", range.OriginalInput);
            // Levels 1 to 6 against "2,4-5": 2 is listed, 3 is not, 4 and 5 fall in the span, 1
            // and 6 are outside, giving false,true,false,true,true,false.
            Assert.Equal(new[] { false, true, false, true, true, false }, Enumerable.Range(1, 6).Select(range.Contains));
            Assert.True(LevelRange.Parse("1-2").Contains(2) && !LevelRange.Parse("1-2").Contains(3));
            Assert.True(LevelRange.Parse("3").Contains(3) && !LevelRange.Parse("3").Contains(2));
            // An empty range contains any level, 7 here. Null parses like an empty input, and its
            // OriginalInput comes back as "".
            Assert.True(LevelRange.Parse("").Contains(7) && LevelRange.Parse(null).OriginalInput == "");
            // Text that is neither a number nor a range makes Parse throw rather than return an
            // empty range.
            Assert.Throws<FormatException>(() => LevelRange.Parse("one"));
        }

        [Fact]
        public void DescriptionComesFromTheAliasThatCarriesIt()
        {
            // Each of the first two is asked through a member from the round-trip pairs above and
            // must still yield its description. UrlMode.Page checks an ordinary member.
            Assert.Equal("Search Provider", SchemaProjectType.SEARCHPROVIDER.DescriptionValueFor());
            Assert.Equal("Offline Browse", SchemaProjectType.ReportBrowse.DescriptionValueFor());
            Assert.Equal("Page", UrlMode.Page.DescriptionValueFor());
        }
    }

    public class CoreTestsRepositories : CoreTestsBase
    {
        [Fact]
        public void LinksAreSelectedAfterReopeningReadOnly()
        {
            // This repository opens in the default mode and is disposed before the read-only one
            // opens, so the writes must be persisted by then.
            using (var repository = new SessionLinkRepository(Folder))
            {
                repository.AddOrUpdate(new SessionLink { RequestUri = "http://example.com/", Level = 1, Status = SessionLinkStatus.Scanned });
                repository.AddOrUpdate(new SessionLink { RequestUri = "http://example.com/Photos/a.jpg", Level = 2, Status = SessionLinkStatus.Failed });
                repository.AddOrUpdate(new SessionLink { RequestUri = "http://example.com/photos/b.jpg", Level = 2, Status = SessionLinkStatus.Downloaded });
                // Same RequestUri as the Failed entry, so AddOrUpdate replaces it. Three links
                // remain, none Failed, and a.jpg now has Length 10.
                repository.AddOrUpdate(new SessionLink { RequestUri = "http://example.com/Photos/a.jpg", Level = 2, Status = SessionLinkStatus.Success, Length = 10 });
            }

            using (var repository = new SessionLinkRepository(Folder, ProjectRepositoryMode.ReadOnly))
            {
                Assert.Equal(3, repository.LoadAll().Count);
                // Only one link was stored as Success, yet two match, so this status query matches
                // more than that one stored value.
                Assert.Equal(2, repository.LoadWithStatus(SessionLinkStatus.Success).Count);
                // "B.JPG" finds the lowercase b.jpg, and "PHOTOS" below matches both "Photos" and
                // "photos", so the text filter ignores case.
                Assert.Equal("http://example.com/photos/b.jpg", repository.LoadWithStatus(SessionLinkStatus.Downloaded, "B.JPG").Single().RequestUri);
                Assert.Equal(2, repository.LoadAll("PHOTOS").Count);
                Assert.Empty(repository.LoadWithStatus(SessionLinkStatus.Failed));
                Assert.Equal(2, repository.LoadForLevel(2).Count);
                Assert.Equal(10, repository.Find("http://example.com/Photos/a.jpg").Length);
            }
        }

        [Fact]
        public void ReadOnlyRepositoryCreatesNothingForAnAbsentFolder()
        {
            // Read-only mode on a folder that doesn't exist yet.
            using (var repository = new SessionLinkRepository(Folder, ProjectRepositoryMode.ReadOnly))
            {
                Assert.Empty(repository.LoadAll());
            }

            // The folder was never created, so neither opening nor querying created anything.
            Assert.False(Directory.Exists(Folder));
        }

        [Fact]
        public void ProjectStateIsSavedAndLoaded()
        {
            var repository = new ProjectStateRepository(Folder);
            // Before any Save there is no stored state, and Load returns null.
            Assert.Null(repository.Load());

            repository.Save(new ProjectState { LinksProcessed = 7, DocumentsScanned = 3, FilesDownloaded = 2, Status = ProjectStatus.Running, TotalBytesDownloaded = 5000, BytesDownloaded = 1200, ElapsedTicks = 99 });
            // A second instance reads what the first saved, so the state lives in the folder, not
            // in the repository object.
            var state = new ProjectStateRepository(Folder).Load();

            // The L suffixes box longs; a boxed int would not equal the boxed long properties.
            Assert.Equal(new object[] { 7, 3, 2, ProjectStatus.Running, 5000L, 1200L, 99L },
                new object[] { state.LinksProcessed, state.DocumentsScanned, state.FilesDownloaded, state.Status, state.TotalBytesDownloaded, state.BytesDownloaded, state.ElapsedTicks });
        }
    }

    public class CoreTestsConfigurationAndUtils : CoreTestsBase
    {
        // A fresh configuration with the defaults, apart from the shared Instance that other tests
        // point at their own folders.
        private static WebripperConfiguration NewConfiguration()
        {
            // Passing true lets Activator call the type's non-public parameterless constructor.
            return (WebripperConfiguration)Activator.CreateInstance(typeof(WebripperConfiguration), true);
        }

        [Fact]
        public void ConfigurationDefaults()
        {
            var configuration = NewConfiguration();
            var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NCollector Studio");

            Assert.Equal(Path.Combine(documents, "Projects"), configuration.ProjectsFolder);
            Assert.Equal(Path.Combine(documents, "Downloads"), configuration.DownloadsFolder);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchProviders"), configuration.SearchProvidersFolder);
            Assert.False(configuration.ReportOnExceptions);
            Assert.Equal(new[] { ".jpg", ".jpeg" }, configuration.PhotoExtensions);
            // Every extension list holds only lowercase, dot-prefixed alphanumeric names.
            Assert.All(configuration.ImageExtensions.Concat(configuration.VideoExtensions).Concat(configuration.DocumentExtensions).Concat(configuration.AudioExtensions),
                extension => Assert.Matches("^\\.[a-z0-9]+$", extension));
            Assert.Empty(configuration.RecentUrls);
        }

        [Fact]
        public void RecentListsAreMostRecentFirstDistinctBoundedAndSaved()
        {
            // The recent-list updates write the real settings file. Its bytes are kept here and
            // restored in finally, or the file is deleted if there was none before.
            var settings = Path.Combine(Log.SettingsDirectory, "settings.xml");
            var original = File.Exists(settings) ? File.ReadAllBytes(settings) : null;
            try
            {
                var configuration = NewConfiguration();
                // Eight URLs, site1 to site8, are added first.
                configuration.UpdateRecentUrls(Enumerable.Range(1, 8).Select(i => "http://site" + i + ".example/"));
                // The second batch goes in front: new, SITE3, other. The empty string is dropped.
                // The older lowercase site3 is removed as a duplicate, so URLs compare without
                // case. Site1, site2 and site4 to site8 follow, ten entries in all.
                configuration.UpdateRecentUrls(new[] { "http://new.example/", "http://SITE3.example/", "http://other.example/", "" });
                // Extensions keep ".jpg" and ".JPG" as separate entries, so they compare with
                // case, but the repeated ".jpg" appears once.
                configuration.UpdateRecentExtensions(new[] { ".jpg", ".JPG", ".jpg" });

                var urls = configuration.RecentUrls.Select(recent => recent.Url).ToList();
                Assert.Equal(new[] { "http://new.example/", "http://SITE3.example/", "http://other.example/", "http://site1.example/" }, urls.Take(4));
                Assert.Equal(10, urls.Count);
                Assert.DoesNotContain("http://site3.example/", urls);
                Assert.Equal(new[] { ".jpg", ".JPG" }, configuration.RecentExtensions.Select(recent => recent.Name));
                // The non-public static Load reads the settings file back. A match shows the
                // updates were saved without an explicit save call.
                var reloaded = (WebripperConfiguration)typeof(WebripperConfiguration).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Assert.Equal(urls, reloaded.RecentUrls.Select(recent => recent.Url));
            }
            finally
            {
                if (original != null)
                {
                    File.WriteAllBytes(settings, original);
                }
                else
                {
                    File.Delete(settings);
                }
            }
        }

        [Theory]
        [InlineData("http://www.example.com/page", "*.example.com")]
        [InlineData("https://example.com", "*.example.com")]
        [InlineData("http://localhost:8080/", "localhost")]
        [InlineData("www.example.com", null)]
        public void RestrictionFormatFromUrl(string url, string expected)
        {
            Assert.Equal(expected, UrlUtil.GetRestrictionFormatFromUrl(url));
        }

        [Fact]
        public void WritePermissionIsTriedWithAFile()
        {
            Directory.CreateDirectory(Folder);

            // The check writes a file to try the permission and removes it again, so the folder
            // stays empty. A folder that doesn't exist gives false.
            Assert.True(CurrentUserPermissions.HasCurrentUserWritePermissionsToFolder(Folder));
            Assert.Empty(Directory.GetFiles(Folder));
            Assert.False(CurrentUserPermissions.HasCurrentUserWritePermissionsToFolder(Path.Combine(Folder, "absent")));
        }
    }
}
