/*
 * Runs the studio's project model, presets, validation, style toggles, domain rule, licence prompt
 * and crash reporter against the shared WebripperConfiguration singleton. The constructor points
 * the downloads and search-provider folders at a fresh temp folder, and Dispose puts the saved
 * values back and deletes that folder. Because every test here and in the other studio tests
 * changes the same singleton, the xUnit collection keeps them from running in parallel. The preset
 * test writes one provider file and then round-trips every factory preset through the .wrp schema
 * twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Search;
using NCollector.Configuration;
using NCollector.Helper;
using NCollector.Model;
using NCollector.ViewModels;
using Xunit;

namespace NCollectorStudio.Tests
{
    /// <summary>
    /// The studio's project model, presets, licence prompt and crash reporter, as far as they load
    /// without WPF.
    /// </summary>
    [Collection("WebripperConfiguration")]
    public class StudioModelTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "StudioModelTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _downloads;
        private readonly string _providers;
        /// <summary>
        /// Only saved here and restored in Dispose; the constructor leaves it alone, and the
        /// crash-report test is the one that switches it.
        /// </summary>
        private readonly bool _reportOnExceptions;

        public StudioModelTests()
        {
            var configuration = WebripperConfiguration.Instance;
            _downloads = configuration.DownloadsFolder;
            _providers = configuration.SearchProvidersFolder;
            _reportOnExceptions = configuration.ReportOnExceptions;
            configuration.DownloadsFolder = Path.Combine(_folder, "Downloads");
            configuration.SearchProvidersFolder = Path.Combine(_folder, "SearchProviders");
            // The provider test writes its XML here and expects Providers to hold exactly this one
            // entry, so the folder must start empty and belong to this test.
            Directory.CreateDirectory(configuration.SearchProvidersFolder);
        }

        public void Dispose()
        {
            var configuration = WebripperConfiguration.Instance;
            configuration.DownloadsFolder = _downloads;
            configuration.SearchProvidersFolder = _providers;
            configuration.ReportOnExceptions = _reportOnExceptions;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task EveryPresetIsSavedAndLoadedBackWithTheSameSettings()
        {
            File.WriteAllText(Path.Combine(WebripperConfiguration.Instance.SearchProvidersFolder, "Test Images.xml"),
                "<SearchProvider><ProviderName>Test Images</ProviderName><SearchUrl>http://127.0.0.1/find?q=[SEARCHQUERY]</SearchUrl>"
                + "<Extensions><Extension>.jpg</Extension><Extension>.png</Extension></Extensions>"
                + "<MinWidth>200</MinWidth><MinHeight>150</MinHeight><MinSize>10</MinSize></SearchProvider>");
            // Single() needs the redirected folder to hold only the file written just above.
            var provider = SearchProviderManager.Instance.Providers.Single();
            var presets = new Func<ProjectModel>[]
            {
                ProjectModelFactory.InitializeForOfflineBrowse, ProjectModelFactory.InitializeForMirrorMode,
                ProjectModelFactory.InitializeForSearch, ProjectModelFactory.InitializeForFileCrawler,
                () => ProjectModelFactory.InitializeSimpleSearch(provider), ProjectModelFactory.InitializeOfflineSinglePage,
                ProjectModelFactory.InitializeOfflineStandardTwoLevels, ProjectModelFactory.InitializeOfflineCompleteSite,
                ProjectModelFactory.InitializeFileCrawlerForMusic, ProjectModelFactory.InitializeFileCrawlerForImages,
                ProjectModelFactory.InitializeFileCrawlerForVideos, ProjectModelFactory.InitializeFileCrawlerForDocuments
            };
            var first = Path.Combine(_folder, "first.wrp");
            var second = Path.Combine(_folder, "second.wrp");
            foreach (var preset in presets)
            {
                var model = preset();
                // Search presets need a provider and a phrase, and site presets need a start URL
                // and a domain rule, so each saved file carries more than the factory defaults.
                if (model.IsSearch())
                {
                    model.SelectedProvider = provider;
                    // A two-line phrase checks that line breaks survive the save and the load.
                    model.SearchPhrase = "red cats" + Environment.NewLine + "dogs";
                }
                else
                {
                    model.Urls.Add(new ProjectUrlModel("http://127.0.0.1/start"));
                    model.DomainRestrictions.Add(new ProjectAllowedDomainModel { UriExpression = "127.0.0.1", LevelExpression = "1-2" });
                }

                // The model is saved, loaded back through the v01 schema, and saved again. Equal
                // file text shows that neither conversion loses or alters anything that reaches
                // the file.
                ProjectModel.CreateProjectfromModel(model).Save(first);
                var loaded = ProjectModel.CreateModelFromProject(await NCollectorStudio.ProjectSchema.v01.ProjectSchema.LoadAsync(first));
                ProjectModel.CreateProjectfromModel(loaded).Save(second);

                Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
                // The file comparison can't catch a setting that both conversions drop in the same
                // way, so the chosen model properties are also compared directly.
                Assert.Equal(Settings(model), Settings(loaded));
            }
        }

        private static string Settings(ProjectModel m)
        {
            // Extensions are compared by their names in order, and keywords only by their count.
            return string.Join("|", m.ProjectType, m.Name, m.TargetFolder, m.Levels, m.MaxPages, m.UserAgent, m.SearchPhrase,
                m.RemoveAds, m.IncludeImages, m.IncludeAudio, m.MinimumWidth, m.MinimumSize, m.ParseCss, m.RemoveJavascript,
                string.Join(",", m.Extensions.Select(e => e.Name)), m.Keywords.Count);
        }

        [Fact]
        public void NameFolderSearchPhraseAndSizesAreValidated()
        {
            var model = new ProjectModel { TargetFolder = Path.Combine(_folder, "Old") };
            // A valid name moves the target folder's last segment with it: "Old" becomes "New (2)"
            // under the same parent.
            model.Name = "New (2)";
            Assert.Equal(Path.Combine(_folder, "New (2)"), model.TargetFolder);
            model.Name = "bad/name";
            // The test expects the 41-character name to be refused as well, and GetErrors("Name")
            // to hold only one message afterwards. The folder keeps the last valid name.
            model.Name = new string('a', 41);
            Assert.Single(model.GetErrors("Name").Cast<string>());
            Assert.Equal(Path.Combine(_folder, "New (2)"), model.TargetFolder);
            model.Name = "Fine";
            Assert.False(model.HasErrors);

            model.TargetFolder = null;
            Assert.NotNull(model.GetErrors("TargetFolder"));
            model.TargetFolder = _folder;

            model.SearchPhrase = "cats" + Environment.NewLine + "dogs!";
            Assert.NotNull(model.GetErrors("SearchPhrase"));
            // A plus sign and an empty line between phrases are accepted, while the "!" above is
            // not.
            model.SearchPhrase = "cats+dogs" + Environment.NewLine + Environment.NewLine + "birds";
            Assert.Null(model.GetErrors("SearchPhrase"));

            model.MinimumSize = 100;
            model.MaximumSize = 50;
            model.MinimumWidth = 300;
            model.MaximumWidth = 200;
            // Both crossed pairs are expected to flag both of their properties, which gives four
            // errors in all.
            Assert.Equal(4, model.GetErrors().Count());
            Assert.NotNull(model.GetErrors("MinimumSize"));
            // A zero maximum size clears the error, and a maximum width equal to the minimum (300
            // and 300) is accepted.
            model.MaximumSize = 0;
            model.MaximumWidth = 300;
            Assert.False(model.HasErrors);
        }

        [Fact]
        public void StyleTogglesAddAndRemoveTheirWholeGroupOnly()
        {
            var model = new ProjectModel();
            var own = new KeywordFilterModel { Keyword = "own", LevelExpression = string.Empty };
            model.Keywords.Add(own);
            model.RemoveAds = true;
            // Switching the toggle on twice must not add the ad filters twice: the count stays at
            // the user's own keyword plus one copy of the group.
            model.RemoveAds = true;
            Assert.True(model.RemoveAds);
            Assert.False(model.RemoveThumbs);
            Assert.Equal(1 + StaticKeywordFilters.AdFilters.Count, model.Keywords.Count);
            // The toggle reads true only while every filter of the group is present, so removing
            // one filter makes it false.
            model.Keywords.Remove(StaticKeywordFilters.AdFilters[0]);
            Assert.False(model.RemoveAds);
            // Switching it off removes the rest of the ad group. Turning PreventLogout on and off
            // then has to leave the user's own keyword as the only entry.
            model.RemoveAds = false;
            model.PreventLogout = true;
            model.PreventLogout = false;
            Assert.Equal(new[] { own }, model.Keywords);

            model.AddExtension(new ExtensionModel { Name = ".zip" });
            // The second .zip is expected to be ignored as a duplicate.
            model.AddExtension(new ExtensionModel { Name = ".zip" });
            model.IncludeImages = true;
            Assert.True(model.IncludeImages);
            // Distinct() is used because the configured image extensions may repeat, and each is
            // expected to be added only once, next to .zip.
            Assert.Equal(WebripperConfiguration.Instance.ImageExtensions.Distinct().Count() + 1, model.Extensions.Count);
            // Switching images off removes only the image group and keeps the extension that was
            // added by hand.
            model.IncludeImages = false;
            Assert.False(model.IncludeImages);
            Assert.Equal(new[] { ".zip" }, model.Extensions.Select(e => e.Name));
        }

        [Fact]
        public void ADomainRuleAnnouncesItsSummaryWhenTheEmbeddedFlagChanges()
        {
            var rule = new ProjectAllowedDomainModel { UriExpression = "127.0.0.1" };
            var changed = new System.Collections.Generic.List<string>();
            rule.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            rule.EnabledForEmbedded = true;
            // The summary is expected to be re-announced through a change notification for
            // "Display", not only the flag's own property.
            Assert.Contains("Display", changed);
            Assert.Equal("Include 127.0.0.1, enabledForEmbedded", rule.Display);
        }

        [Fact]
        public void TrialTextIsEmptyWithoutLicence()
        {
            // With a null licence the text is empty rather than null.
            Assert.Equal(string.Empty, new LicensePromptViewModel(null).ContinueTrialText);
        }

        [Fact]
        public void CrashReportIsSentOnlyWhileReportingIsOn()
        {
            var reporter = new CallstackReporter();
            WebripperConfiguration.Instance.ReportOnExceptions = false;
            // With reporting off, neither call may throw, whether the exception is set or null.
            reporter.ReportExceptionIfReportingEnabled(new InvalidOperationException("boom"), "boom");
            reporter.ReportExceptionIfReportingEnabled(null, "boom");

            // The test host has no client endpoint, so only an attempt to send fails.
            WebripperConfiguration.Instance.ReportOnExceptions = true;
            // ThrowsAny also accepts subclasses of InvalidOperationException as the failure of the
            // send.
            Assert.ThrowsAny<InvalidOperationException>(() => reporter.ReportExceptionIfReportingEnabled(null, "boom"));
        }
    }
}
