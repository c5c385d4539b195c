/*
 * Covers search providers read from XML files, how a provider configures a search project, a live
 * search run against a local site, and the import of older project files. The constructor points
 * the shared configuration's downloads and providers folders into a temp folder, and Dispose
 * restores them. The class is in the WebripperConfiguration collection so that no test sharing
 * that collection runs while the folders are changed. WriteProvider always writes Local.xml, so
 * each call replaces the single provider named Local.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Import;
using Garsalix.Net.NCollector.Core.Search;
using Garsalix.Net.NCollector.Core.Spider;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;
using Xunit;

namespace NCollectorStudio.Tests
{
    using ProjectSchema = global::NCollectorStudio.ProjectSchema.v01.ProjectSchema;

    /// <summary>
    /// Search providers, search projects and the import of older project files.
    /// </summary>
    [Collection("WebripperConfiguration")]
    public class SearchImportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "SearchImportTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _downloads;
        private readonly string _providers;

        public SearchImportTests()
        {
            var configuration = WebripperConfiguration.Instance;
            // The shared Instance's folders are saved so Dispose can restore them.
            _downloads = configuration.DownloadsFolder;
            _providers = configuration.SearchProvidersFolder;
            configuration.DownloadsFolder = Path.Combine(_folder, "Downloads");
            configuration.SearchProvidersFolder = Path.Combine(_folder, "SearchProviders");
            // The providers folder must exist before any provider file is written into it.
            Directory.CreateDirectory(configuration.SearchProvidersFolder);
        }

        public void Dispose()
        {
            WebripperConfiguration.Instance.DownloadsFolder = _downloads;
            WebripperConfiguration.Instance.SearchProvidersFolder = _providers;
            Directory.Delete(_folder, true);
        }

        private static SearchProvider WriteProvider(string searchUrl, int levels)
        {
            File.WriteAllText(Path.Combine(WebripperConfiguration.Instance.SearchProvidersFolder, "Local.xml"),
                "<SearchProvider><ProviderName>Local</ProviderName><SearchUrl>" + searchUrl + "</SearchUrl>"
                + "<SafeSearchParameter>safe=on</SafeSearchParameter><Extensions><Extension>.jpg</Extension><Extension>.png</Extension></Extensions>"
                + "<MinWidth>200</MinWidth><MinHeight>150</MinHeight><MinSize>10</MinSize><Levels>" + levels + "</Levels></SearchProvider>");
            // The lookup happens after the file is written, and the later folder change shows that
            // Providers reflects the folder as it currently stands.
            return SearchProviderManager.Instance.Providers.Single(provider => provider.ProviderName == "Local");
        }

        [Fact]
        public void ProvidersAreLoadedFromTheFolderAndUnreadableFilesAreLeftOut()
        {
            var folder = WebripperConfiguration.Instance.SearchProvidersFolder;
            // One file holds truncated XML and one has a SearchUrl without the [SEARCHQUERY]
            // placeholder. Neither appears in the list.
            File.WriteAllText(Path.Combine(folder, "Broken.xml"), "<SearchProvider><ProviderName>Broken");
            File.WriteAllText(Path.Combine(folder, "NoQuery.xml"), "<SearchProvider><ProviderName>NoQuery</ProviderName><SearchUrl>http://127.0.0.1/</SearchUrl></SearchProvider>");
            var provider = WriteProvider("http://127.0.0.1/find?q=[SEARCHQUERY]", 1);

            Assert.Equal(new[] { "Local" }, SearchProviderManager.Instance.Providers.Select(p => p.ProviderName));
            Assert.Equal(new[] { ".jpg", ".png" }, provider.Extensions);
            Assert.Equal(new[] { 200, 150, 10 }, new[] { provider.MinWidth, provider.MinHeight, provider.MinSize });
            // A SafeSearchParameter in the file makes safe mode supported.
            Assert.True(provider.IsSafeModeSupported);

            // The providers shipped with the program are copied beside it and read when the setting names their folder.
            WebripperConfiguration.Instance.SearchProvidersFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchProviders");
            Assert.Equal(new[] { "Bing Images", "Google Images" }, SearchProviderManager.Instance.Providers.Select(p => p.ProviderName));
        }

        [Fact]
        public void ASearchProjectGetsOneAddressPerQueryTheDepthAndTheProvidersExtensions()
        {
            var provider = WriteProvider("http://127.0.0.1/find?q=[SEARCHQUERY]", 3);
            var project = new ProjectSchema { ProjectType = SchemaProjectType.Fixed, SafeMode = true };
            // "red cats" becomes red+cats and "dogs&more" becomes dogs%26more. SafeMode appends
            // &safe=on to each URL.
            project.AddParameter("[SEARCHQUERY]", "red cats");
            project.AddParameter("[SEARCHQUERY]", "dogs&more");
            provider.ConfigureProject(project);

            Assert.Equal(new[] { "http://127.0.0.1/find?q=red+cats&safe=on", "http://127.0.0.1/find?q=dogs%26more&safe=on" }, project.Urls.Select(u => u.Url));
            // The provider's Levels value becomes the project's level limit.
            Assert.Equal(3, project.LevelLimit);
            Assert.Equal(new[] { ".jpg", ".png" }, project.DownloaderOptions.Extensions.Select(e => e.Name));
            // Files with the provider's extensions are fetched even beyond the level limit.
            Assert.True(project.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions);
            Assert.False(project.IsDomainRestricted());

            // Without safe mode no parameter is added, and the project's own extensions stay.
            project = new ProjectSchema { ProjectType = SchemaProjectType.Fixed };
            project.AddParameter("[SEARCHQUERY]", "cats");
            project.DownloaderOptions.AddExtension(".gif", null);
            provider.ConfigureProject(project);
            // Without SafeMode no &safe=on is added.
            Assert.Equal("http://127.0.0.1/find?q=cats", project.Urls.Single().Url);
            // Extensions already on the project win over the provider's list.
            Assert.Equal(".gif", project.DownloaderOptions.Extensions.Single().Name);
        }

        [Fact]
        public void ASearchRunSavesTheImagesLinkedFromTheResultsPages()
        {
            using (var site = new TestSite())
            {
                // a.jpg matches the extensions, c.gif does not, and d.jpg is on more.html, a page
                // beyond the provider's single level. Only a.jpg and b.png should be saved.
                site.Add("/find?q=red+cats&safe=on", "text/html", "<html><body><a href='/a.jpg'>a</a><a href='/c.gif'>c</a><a href='/more.html'>more</a></body></html>");
                site.Add("/find?q=dogs&safe=on", "text/html", "<html><body><img src='/b.png'></body></html>");
                site.Add("/more.html", "text/html", "<html><body><img src='/d.jpg'></body></html>");
                foreach (var name in new[] { "/a.jpg", "/b.png", "/c.gif", "/d.jpg" })
                {
                    // Substring(3) skips "/a." and similar, so the types become image/jpg,
                    // image/png, image/gif and image/jpg.
                    site.Add(name, "image/" + name.Substring(3), new byte[] { 1, 2, 3 });
                }
                var project = new ProjectSchema
                {
                    Name = "SearchImportTests " + Guid.NewGuid().ToString("N"),
                    TargetFolder = Path.Combine(_folder, "Search"),
                    ProjectType = SchemaProjectType.Fixed,
                    SafeMode = true
                };
                project.AddParameter("[SEARCHQUERY]", "red cats");
                project.AddParameter("[SEARCHQUERY]", "dogs");
                WriteProvider(site.BaseUrl + "find?q=[SEARCHQUERY]", 1).ConfigureProject(project);

                // Run is called directly and the links are read only after it returns.
                new WebripperSpider(project).Run();
                // The run leaves a log named after the project in the settings directory.
                File.Delete(Path.Combine(Garsalix.Utils.Log.SettingsDirectory, project.Name + ".log"));
                using (var links = new SessionLinkRepository(project.TargetFolder, ProjectRepositoryMode.ReadOnly))
                {
                    var saved = links.LoadWithStatus(SessionLinkStatus.Success);
                    Assert.Equal(new[] { "a.jpg", "b.png" }, saved.Select(link => Path.GetFileName(link.RequestUri)).OrderBy(name => name));
                    Assert.All(saved, link => Assert.True(File.Exists(Path.Combine(project.TargetFolder, link.LocalRelativePath))));
                }
            }
        }

        [Fact]
        public async Task ConvertReadsTheAddressesAndNameOfAnOlderFileAndSavesOnRequest()
        {
            var path = Path.Combine(_folder, "Old rip.wrp");
            // Addresses are embedded in free text and XML. &amp; must decode, the trailing dot
            // must drop, the repeated address must appear once, the wrapping parenthesis must be
            // cut, and A_(b) must keep its balanced pair.
            var text = "<Project><Start>http://a.example/x?p=1&amp;q=2</Start>\n[Links]\nhttps://b.example/y.\nhttp://a.example/x?p=1&amp;q=2\n"
                + "(old copy at http://mirror.example.com/news). http://c.example/A_(b)</Project>";
            File.WriteAllText(path, text);

            // Passing false converts without writing, which is why the file text is unchanged
            // below.
            var project = VersionTwoSchemaImporter.Convert(path, false);
            Assert.Equal(new[] { "http://a.example/x?p=1&q=2", "https://b.example/y", "http://mirror.example.com/news", "http://c.example/A_(b)" }, project.Urls.Select(u => u.Url));
            Assert.Equal("Old rip", project.Name);
            Assert.Equal(SchemaProjectType.FileRip, project.ProjectType);
            // The target folder sits under the downloads folder and is named after the file
            // without its extension.
            Assert.Equal(Path.Combine(WebripperConfiguration.Instance.DownloadsFolder, "Old rip"), project.TargetFolder);
            Assert.Equal(2, project.LevelLimit);
            Assert.Equal(text, File.ReadAllText(path));

            // Passing true overwrites the older file with a project that LoadAsync can read.
            VersionTwoSchemaImporter.Convert(path, true);
            var saved = await ProjectSchema.LoadAsync(path);
            Assert.Equal("Old rip", saved.Name);
            Assert.Equal(project.Urls.Select(u => u.Url), saved.Urls.Select(u => u.Url));

            File.WriteAllText(path, "<Project><Name>nothing here</Name></Project>");
            // A file with no addresses converts to null.
            Assert.Null(VersionTwoSchemaImporter.Convert(path, true));
        }
    }
}
