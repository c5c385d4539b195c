/*
 * Drives the wizard dialog through TestDialog, which captures error text instead of showing it.
 * Caliburn's IoC.GetInstance is pointed at a dictionary that holds one TestPage per page
 * interface, and an EventAggregator delivers the dialog's messages to a Recorder. The Configure
 * methods fill Items with the page sequence for a project kind. Next moves forward only when the
 * active page's CanMoveToNextPage agrees. Finish checks the name, writes the .wrp file and
 * publishes a refresh message followed by a confirm message, while Cancel publishes a cancel
 * message. The ProjectsFolder, DownloadsFolder and SearchProvidersFolder settings are redirected
 * to a temp folder in the constructor and restored in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Search;
using NCollector.Model;
using NCollector.ViewModels.Messages;
using NCollector.Wizard.ViewModels;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollectorStudio.ProjectSchema.v01;
using Xunit;

namespace NCollectorStudio.Tests
{
    using ProjectSchema = NCollectorStudio.ProjectSchema.v01.ProjectSchema;

    /// <summary>
    /// The wizard dialog (its pages per kind, finish, cancel) and the import into the library. The
    /// shell can't load without WPF (its taskbar progress state), so the import is tested through
    /// the dialog's library methods that the shell calls. Pages hold their views, so small doubles
    /// stand in for them.
    /// </summary>
    [Collection("WebripperConfiguration")]
    public class StudioStartTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "StudioStartTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the projects, downloads and search-provider folders, in that order; Dispose reads
        /// them back by the same indexes.
        /// </summary>
        private readonly string[] _savedFolders;
        /// <summary>
        /// Keyed by the interface type the dialog asks IoC for. The tests compare pages by
        /// reference, so each key holds its own instance.
        /// </summary>
        private readonly Dictionary<Type, object> _pages = new Dictionary<Type, object>();
        private readonly Recorder _recorder = new Recorder();
        private readonly TestDialog _dialog;

        public StudioStartTests()
        {
            var configuration = WebripperConfiguration.Instance;
            _savedFolders = new[] { configuration.ProjectsFolder, configuration.DownloadsFolder, configuration.SearchProvidersFolder };
            configuration.ProjectsFolder = Path.Combine(_folder, "Projects");
            configuration.DownloadsFolder = Path.Combine(_folder, "Downloads");
            configuration.SearchProvidersFolder = Path.Combine(_folder, "SearchProviders");
            Directory.CreateDirectory(configuration.SearchProvidersFolder);

            foreach (var type in new[] { typeof(IProjectSetupWizardViewModel), typeof(IExtensionsWizardViewModel), typeof(IKeywordsWizardViewModel),
                typeof(IParserOptionsWizardViewModel), typeof(ITranslatorOptionsWizardViewModel), typeof(ISearchWizardViewModel), typeof(ISimpleSearchWizardViewModel) })
            {
                _pages[type] = new TestPage();
            }
            // Replaces Caliburn's static resolver. The key is ignored, and a type missing from
            // _pages throws KeyNotFoundException.
            IoC.GetInstance = (type, key) => _pages[type];

            var events = new EventAggregator();
            // The recorder is kept in a field, so it stays reachable for as long as the aggregator
            // is in use.
            events.Subscribe(_recorder);
            _dialog = new TestDialog(events);
        }

        public void Dispose()
        {
            var configuration = WebripperConfiguration.Instance;
            configuration.ProjectsFolder = _savedFolders[0];
            configuration.DownloadsFolder = _savedFolders[1];
            configuration.SearchProvidersFolder = _savedFolders[2];
            Directory.Delete(_folder, true);
        }

        private object Page<T>()
        {
            return _pages[typeof(T)];
        }

        [Fact]
        public void EachKindHasItsPagesInOrderAndNextAsksThePage()
        {
            // Maps each configure method to the pages it must set up, in the order they are shown.
            // The file rip is the only kind that adds both the extensions page and the keywords
            // page.
            var kinds = new Dictionary<System.Action, object[]>
            {
                { _dialog.ConfigureForFileRip, new[] { Page<IProjectSetupWizardViewModel>(), Page<IExtensionsWizardViewModel>(), Page<IKeywordsWizardViewModel>(), Page<IParserOptionsWizardViewModel>(), Page<ITranslatorOptionsWizardViewModel>() } },
                { _dialog.ConfigureForMirror, new[] { Page<IProjectSetupWizardViewModel>(), Page<IKeywordsWizardViewModel>(), Page<IParserOptionsWizardViewModel>(), Page<ITranslatorOptionsWizardViewModel>() } },
                { _dialog.ConfigureForOfflineBrowse, new[] { Page<IProjectSetupWizardViewModel>(), Page<IKeywordsWizardViewModel>(), Page<IParserOptionsWizardViewModel>(), Page<ITranslatorOptionsWizardViewModel>() } },
                { _dialog.ConfigureForSearch, new[] { Page<ISearchWizardViewModel>(), Page<IExtensionsWizardViewModel>() } },
                { _dialog.ConfigureForSimpleSearch, new[] { Page<ISimpleSearchWizardViewModel>() } }
            };
            foreach (var kind in kinds)
            {
                kind.Key();
                Assert.Equal(kind.Value, _dialog.Items.Cast<object>());
                Assert.Same(kind.Value[0], _dialog.ActiveItem);
                Assert.Equal("Step 1 of " + kind.Value.Length, _dialog.ProgressTitle);
                // Finish is expected to be allowed at once only for a single-page wizard, such as
                // the simple search.
                Assert.Equal(kind.Value.Length == 1, _dialog.CanFinish);
            }

            _dialog.ConfigureForFileRip();
            ((TestPage)_dialog.ActiveItem).AllowsNext = false;
            // The refused page keeps the dialog on its first step.
            _dialog.Next();
            Assert.Equal("Step 1 of 5", _dialog.ProgressTitle);
            ((TestPage)_dialog.ActiveItem).AllowsNext = true;
            // The two moves go from page 1 to page 3, which is the keywords page for a file rip.
            _dialog.Next();
            _dialog.Next();
            Assert.Same(Page<IKeywordsWizardViewModel>(), _dialog.ActiveItem);
            _dialog.Back();
            Assert.Equal("Step 2 of 5", _dialog.ProgressTitle);
            // On a middle step both directions are open, but Finish is not.
            Assert.True(_dialog.CanBack && _dialog.CanNext && !_dialog.CanFinish);
        }

        [Fact]
        public void AReusedPageAnnouncesAllItsValuesAgainWhenShown()
        {
            // The pages' own activation reads the studio's resources, which need WPF.
            var page = new BarePage(_dialog);
            // The mirror wizard's fourth page is the translator page, so three calls to Next from
            // step 1 reach this page.
            _pages[typeof(ITranslatorOptionsWizardViewModel)] = page;
            var announced = new List<string>();
            page.PropertyChanged += (sender, args) => announced.Add(args.PropertyName);
            ((IActivate)_dialog).Activate();
            _dialog.ConfigureForMirror();
            _dialog.Next();
            _dialog.Next();
            _dialog.Next();

            Assert.Same(page, _dialog.ActiveItem);
            // An empty property name in a change notification means that all of its values
            // changed.
            Assert.Contains(string.Empty, announced);
        }

        [Fact]
        public async Task FinishSavesEachKindIntoTheProjectsFolderAndAnnouncesIt()
        {
            File.WriteAllText(Path.Combine(WebripperConfiguration.Instance.SearchProvidersFolder, "Test Images.xml"),
                "<SearchProvider><ProviderName>Test Images</ProviderName><SearchUrl>http://127.0.0.1/find?q=[SEARCHQUERY]</SearchUrl>"
                + "<Extensions><Extension>.jpg</Extension></Extensions></SearchProvider>");
            var provider = SearchProviderManager.Instance.Providers.Single();
            // Each model is paired with the configure call for its kind. The simple search gets a
            // null provider because InitializeSimpleSearch has already set one.
            var kinds = new List<Tuple<ProjectModel, System.Action>>
            {
                Tuple.Create(Site(ProjectModelFactory.InitializeFileCrawlerForImages(), "Rip"), (System.Action)_dialog.ConfigureForFileRip),
                Tuple.Create(Site(ProjectModelFactory.InitializeForMirrorMode(), "Mirror"), (System.Action)_dialog.ConfigureForMirror),
                Tuple.Create(Site(ProjectModelFactory.InitializeOfflineSinglePage(), "Offline"), (System.Action)_dialog.ConfigureForOfflineBrowse),
                Tuple.Create(Search(ProjectModelFactory.InitializeForSearch(), provider, "cats"), (System.Action)_dialog.ConfigureForSearch),
                Tuple.Create(Search(ProjectModelFactory.InitializeSimpleSearch(provider), null, "dogs"), (System.Action)_dialog.ConfigureForSimpleSearch)
            };
            foreach (var kind in kinds)
            {
                // Cleared for each kind, so indexes 0 and 1 refer to this Finish only.
                _recorder.Messages.Clear();
                // The model has to be in place before the configure call, which builds the pages
                // for it.
                _dialog.ProjectModel = kind.Item1;
                kind.Item2();
                _dialog.Finish();

                // A new project is saved in the projects folder under its name plus ".wrp".
                var file = Path.Combine(WebripperConfiguration.Instance.ProjectsFolder, kind.Item1.Name + ".wrp");
                var saved = await ProjectSchema.LoadAsync(file);
                Assert.Equal(kind.Item1.ProjectType, saved.ProjectType);
                Assert.Equal(kind.Item1.Name, saved.Name);
                Assert.Equal(file, ((RefreshProjectsMessage)_recorder.Messages[0]).ProjectFileToSelect);
                Assert.IsType<ConfirmWizardMessage>(_recorder.Messages[1]);
            }
            // Search projects are named after the provider and the phrase, which gives "Test
            // Images-cats" and "Test Images-dogs". Names are sorted, because GetFiles gives no
            // fixed order.
            Assert.Equal(new[] { "Mirror.wrp", "Offline.wrp", "Rip.wrp", "Test Images-cats.wrp", "Test Images-dogs.wrp" },
                Directory.GetFiles(WebripperConfiguration.Instance.ProjectsFolder).Select(Path.GetFileName).OrderBy(name => name));

            // A modified project is saved over its own file, whatever its name now is.
            var own = Path.Combine(_folder, "own.wrp");
            // This reuses the model from the last kind, the simple search. Once ProjectFile is
            // set, Finish writes to that path instead of deriving one from the name.
            _dialog.ProjectFile = own;
            _dialog.ProjectModel.Name = "Renamed";
            _dialog.Finish();
            Assert.Equal("Renamed", (await ProjectSchema.LoadAsync(own)).Name);
            Assert.False(File.Exists(Path.Combine(WebripperConfiguration.Instance.ProjectsFolder, "Renamed.wrp")));
        }

        [Fact]
        public void FinishIsRefusedWithAnInvalidNameAndCancelIsAnnounced()
        {
            _dialog.ProjectModel = Site(ProjectModelFactory.InitializeForFileCrawler(), "Not/a name?");
            _dialog.ConfigureForFileRip();
            _dialog.Finish();

            // The check only needs the start of the message.
            Assert.Contains("The name can only contain", _dialog.ShownErrors);
            // The projects folder is never created, so nothing was written on the refused finish.
            Assert.False(Directory.Exists(WebripperConfiguration.Instance.ProjectsFolder));
            Assert.Empty(_recorder.Messages);

            _dialog.Cancel();
            Assert.IsType<CancelWizardMessage>(_recorder.Messages.Single());
        }

        [Fact]
        public async Task AnOlderProjectFileIsImportedIntoTheLibrary()
        {
            var older = Path.Combine(_folder, "Old Project.ndprj");
            // Older projects are INI-style text, and the Start key gives the crawl URL.
            File.WriteAllText(older, "[Project]\r\nStart=http://127.0.0.1/gallery/\r\nLevels=3\r\n");
            var empty = Path.Combine(_folder, "Empty.ndprj");
            File.WriteAllText(empty, "[Project]\r\nLevels=3\r\n");
            var other = Path.Combine(_folder, "Links.txt");
            File.WriteAllText(other, "http://127.0.0.1/");

            var libraryFile = await WizardDialogViewModel.ImportIntoLibrary(older);

            // The imported file goes into the projects folder and keeps the older file's base
            // name, with the extension changed to .wrp.
            Assert.Equal(Path.Combine(WebripperConfiguration.Instance.ProjectsFolder, "Old Project.wrp"), libraryFile);
            var imported = await ProjectSchema.LoadAsync(libraryFile);
            Assert.Equal(SchemaProjectType.FileRip, imported.ProjectType);
            Assert.Equal("http://127.0.0.1/gallery/", imported.Urls.Single().Url);
            // The import leaves the older file as it was.
            Assert.StartsWith("[Project]", File.ReadAllText(older));
            // A project without a Start URL, and a file that isn't a project, both give null.
            Assert.Null(await WizardDialogViewModel.ImportIntoLibrary(empty));
            Assert.Null(await WizardDialogViewModel.ImportIntoLibrary(other));
            // A current project file is copied as it is.
            Assert.Equal(libraryFile, await WizardDialogViewModel.ImportIntoLibrary(libraryFile));
        }

        /// <summary>
        /// Gives a site preset a name and a start URL, so Finish has something to save.
        /// </summary>
        private static ProjectModel Site(ProjectModel model, string name)
        {
            model.Name = name;
            model.Urls.Add(new ProjectUrlModel("http://127.0.0.1/"));
            return model;
        }

        /// <summary>
        /// A null provider leaves the one the preset already holds.
        /// </summary>
        private static ProjectModel Search(ProjectModel model, SearchProvider provider, string phrase)
        {
            if (provider != null)
            {
                model.SelectedProvider = provider;
            }
            model.SearchPhrase = phrase;
            return model;
        }

        /// <summary>
        /// Captures the text passed to ShowErrors, so a refused Finish can be checked without a
        /// window.
        /// </summary>
        private class TestDialog : WizardDialogViewModel
        {
            public TestDialog(IEventAggregator events) : base(events, null)
            {
            }

            public string ShownErrors { get; private set; }

            protected override void ShowErrors(string errors)
            {
                ShownErrors = errors;
            }
        }

        /// <summary>
        /// A single class satisfies every page interface, so one dictionary can hand any page type
        /// back to the dialog. Clearing AllowsNext makes the dialog refuse to move on.
        /// </summary>
        private class TestPage : IProjectSetupWizardViewModel, IExtensionsWizardViewModel, IKeywordsWizardViewModel, IParserOptionsWizardViewModel,
            ITranslatorOptionsWizardViewModel, ISearchWizardViewModel, ISimpleSearchWizardViewModel
        {
            public bool AllowsNext = true;

            public bool CanMoveToNextPage()
            {
                return AllowsNext;
            }

            public string LiteVersionInformation { get { return string.Empty; } }

            public string DownloadQueryValue { get { return "test"; } }
        }

        /// <summary>
        /// Gets the activation behaviour of WizardPageViewModelBase without the resources that the
        /// studio's own pages read when shown.
        /// </summary>
        private class BarePage : WizardPageViewModelBase, ITranslatorOptionsWizardViewModel
        {
            public BarePage(IWizardDialogViewModel dialog) : base(dialog)
            {
            }

            public override string DownloadQueryValue { get { return "bare"; } }
        }

        /// <summary>
        /// Records the three wizard messages in the order they arrive, so tests can check both
        /// their kind and their sequence.
        /// </summary>
        private class Recorder : IHandle<RefreshProjectsMessage>, IHandle<ConfirmWizardMessage>, IHandle<CancelWizardMessage>
        {
            public readonly List<object> Messages = new List<object>();

            public void Handle(RefreshProjectsMessage message) { Messages.Add(message); }

            public void Handle(ConfirmWizardMessage message) { Messages.Add(message); }

            public void Handle(CancelWizardMessage message) { Messages.Add(message); }
        }
    }
}
