using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Shell;
using Caliburn.Micro;
using Garsalix.Net.NCollector.Core.Search;
using Garsalix.Net.NCollector.Core.Spider;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using NCollector.Extensions;
using NCollector.Helper;
using NCollector.Model;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;
using NCollector.Wizard.ViewModels;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.ViewModels
{
    /// <summary>
    /// The studio's window: shows the main screen, or the running screen while a project runs;
    /// opens the wizard for each kind of project, imports projects and starts runs.
    /// </summary>
    public class ShellViewModel : Conductor<object>.Collection.OneActive, IShellViewModel,
        IHandle<ModifyProjectMessage>,
        IHandle<RunProjectConsoleMessage>,
        IHandle<RunProjectMessage>,
        IHandle<UpdateProgressStateMessage>,
        IHandle<DisplayStopDialogMessage>
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(ShellViewModel));
        private readonly IMainViewModel _mainViewModel;
        private readonly WizardDialogViewModel _wizardDialogViewModel;
        private readonly IEventAggregator _events;
        private readonly IWindowManager _windowManager;
        private WebripperSpider _currentSpider;
        private string _licensee;
        private int _overlays;
        private TaskbarItemProgressState _progressState;
        private bool _modifiedDuringRun;
        private bool _closeAfterRun;

        /// <summary>
        /// The wizard dialog is taken as itself, not by its interface, because the shell tells it
        /// which project file is being modified.
        /// </summary>
        public ShellViewModel(IMainViewModel mainViewModel, WizardDialogViewModel wizardDialogViewModel, IEventAggregator events, IWindowManager windowManager)
        {
            _mainViewModel = mainViewModel;
            _wizardDialogViewModel = wizardDialogViewModel;
            _events = events;
            _windowManager = windowManager;

            _events.Subscribe(this);
            ActivateItem(_mainViewModel);
        }

        #region Properties

        /// <summary>
        /// The spider of the project that runs, null when none does; each change is announced.
        /// </summary>
        public WebripperSpider CurrentSpider
        {
            get { return _currentSpider; }
            set
            {
                _currentSpider = value;
                NotifyOfPropertyChange(() => CurrentSpider);
                _events.PublishOnUIThread(new CurrentSpiderChangedMessage(value));
            }
        }

        public string ApplicationName
        {
            get { return "NCollector Studio"; }
        }

        /// <summary>
        /// The window title: the program and whom it is licensed to.
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                return string.IsNullOrEmpty(Licensee) ? ApplicationName : string.Format("{0} (licensed to {1})", ApplicationName, Licensee);
            }
        }

        /// <summary>
        /// The licensee's name, from the licence the start validated.
        /// </summary>
        public string Licensee
        {
            get { return _licensee; }
            set
            {
                _licensee = value;
                NotifyOfPropertyChange(() => ApplicationTitle);
            }
        }

        /// <summary>
        /// True while a dialog dims the window.
        /// </summary>
        public bool IsOverlayVisible
        {
            get { return _overlays > 0; }
        }

        /// <summary>
        /// The progress the taskbar button shows.
        /// </summary>
        public TaskbarItemProgressState ProgressState
        {
            get { return _progressState; }
            set
            {
                _progressState = value;
                NotifyOfPropertyChange(() => ProgressState);
            }
        }

        #endregion

        #region Overlay and stop dialog

        /// <summary>
        /// Dialogs may open from dialogs, so the overlay stays until each has hidden it.
        /// </summary>
        public void ShowOverlay()
        {
            _overlays++;
            NotifyOfPropertyChange(() => IsOverlayVisible);
        }

        public void HideOverlay()
        {
            _overlays = Math.Max(0, _overlays - 1);
            NotifyOfPropertyChange(() => IsOverlayVisible);
        }

        /// <summary>
        /// Asks whether to stop the run; the dialog's buttons act themselves. The task is complete
        /// when it returns and holds the answer.
        /// </summary>
        public Task DisplayStopDialog(StopDialogMode mode)
        {
            return Task.FromResult(AskToStop(mode));
        }

        /// <summary>
        /// The running screen's Stop asks through this message.
        /// </summary>
        public void Handle(DisplayStopDialogMessage message)
        {
            DisplayStopDialog(message.DialogMode);
        }

        private StopConfirmResult AskToStop(StopDialogMode mode)
        {
            var stopConfirmViewModel = IoC.Get<IStopConfirmViewModel>();
            stopConfirmViewModel.DialogMode = mode;
            stopConfirmViewModel.Project = CurrentSpider != null ? CurrentSpider.CurrentConfiguration : null;
            ShowOverlay();
            try
            {
                _windowManager.ShowDialog(stopConfirmViewModel);
            }
            finally
            {
                HideOverlay();
            }
            return stopConfirmViewModel.ResultState;
        }

        /// <summary>
        /// Closing the window during a run asks first; Cancel keeps the window and the run.
        /// </summary>
        public override void CanClose(System.Action<bool> callback)
        {
            // On Stop the window waits for the run to end and save its records, then closes.
            _closeAfterRun = CurrentSpider != null && AskToStop(StopDialogMode.End) != StopConfirmResult.Cancel;
            callback(CurrentSpider == null);
        }

        #endregion

        #region Wizards

        public void DisplayNewFileRipWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeForFileCrawler(), input, _wizardDialogViewModel.ConfigureForFileRip);
        }

        public void DisplayNewMirrorWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeForMirrorMode(), input, _wizardDialogViewModel.ConfigureForMirror);
        }

        public void DisplayNewOfflineBrowseWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeForOfflineBrowse(), input, _wizardDialogViewModel.ConfigureForOfflineBrowse);
        }

        public void DisplayNewSearchWizard()
        {
            ShowWizard(ProjectModelFactory.InitializeForSearch(), null, _wizardDialogViewModel.ConfigureForSearch);
        }

        public void DisplayGoogleSearchWizard()
        {
            DisplaySimpleSearchWizard("Google");
        }

        public void DisplayBingSearchWizard()
        {
            DisplaySimpleSearchWizard("Bing");
        }

        public void DisplaySinglePageOptimizedOfflineWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeOfflineSinglePage(), input, _wizardDialogViewModel.ConfigureForOfflineBrowse);
        }

        public void DisplayNewsSiteOptimizedOfflineWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeOfflineStandardTwoLevels(), input, _wizardDialogViewModel.ConfigureForOfflineBrowse);
        }

        public void DisplayCompleteOptimizedOfflineWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeOfflineCompleteSite(), input, _wizardDialogViewModel.ConfigureForOfflineBrowse);
        }

        public void DisplayImageOptimizedWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeFileCrawlerForImages(), input, _wizardDialogViewModel.ConfigureForFileRip);
        }

        public void DisplayVideoOptimizedWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeFileCrawlerForVideos(), input, _wizardDialogViewModel.ConfigureForFileRip);
        }

        public void DisplayDocumentOptimizedWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeFileCrawlerForDocuments(), input, _wizardDialogViewModel.ConfigureForFileRip);
        }

        public void DisplayMusicOptimizedWizard(string input)
        {
            ShowWizard(ProjectModelFactory.InitializeFileCrawlerForMusic(), input, _wizardDialogViewModel.ConfigureForFileRip);
        }

        /// <summary>
        /// The provider is the first one whose name starts with the engine's name.
        /// </summary>
        private void DisplaySimpleSearchWizard(string engine)
        {
            var provider = SearchProviderManager.Instance.Providers.FirstOrDefault(p => p.ProviderName.StartsWith(engine, StringComparison.OrdinalIgnoreCase));
            if (provider == null)
            {
                _windowManager.ShowMetroMessageBox(string.Format("No {0} search provider was found in the search providers folder.", engine));
                return;
            }
            ShowWizard(ProjectModelFactory.InitializeSimpleSearch(provider), null, _wizardDialogViewModel.ConfigureForSimpleSearch);
        }

        /// <summary>
        /// Opens the wizard on the model: an address given (typed or dropped on a tile) becomes the
        /// project's start address with its domain rule, as if added on the setup page.
        /// </summary>
        private void ShowWizard(ProjectModel model, string input, System.Action configure, string projectFile = null)
        {
            if (!string.IsNullOrEmpty(input))
            {
                model.Urls.Add(new ProjectUrlModel(input.Trim()));
                var restriction = UrlUtil.GetRestrictionFormatFromUrl(input.Trim());
                if (restriction != null)
                {
                    model.DomainRestrictions.Add(new ProjectAllowedDomainModel { UriExpression = restriction });
                }
            }
            _wizardDialogViewModel.ProjectModel = model;
            _wizardDialogViewModel.ProjectFile = projectFile;
            configure();
            ActivateItem(_mainViewModel);
            _mainViewModel.ShowWizard();
        }

        /// <summary>
        /// Opens the wizard on a saved project, configured for its kind; Finish saves it over its
        /// own file.
        /// </summary>
        public void Handle(ModifyProjectMessage message)
        {
            var project = message.Project;
            var model = ProjectModel.CreateModelFromProject(project);
            model.IsNew = false;
            if (model.IsSearch() && model.SelectedProvider == null)
            {
                _windowManager.ShowMetroMessageBox(string.Format("The search provider \"{0}\" of this project was not found in the search providers folder.", project.ProviderName));
                return;
            }
            _modifiedDuringRun = CurrentSpider != null;

            System.Action configure = _wizardDialogViewModel.ConfigureForFileRip;
            if (project.ProjectType == SchemaProjectType.Mirror)
            {
                configure = _wizardDialogViewModel.ConfigureForMirror;
            }
            else if (project.ProjectType == SchemaProjectType.OfflineBrowse)
            {
                configure = _wizardDialogViewModel.ConfigureForOfflineBrowse;
            }
            else if (project.ProjectType == SchemaProjectType.Dynamic)
            {
                configure = _wizardDialogViewModel.ConfigureForSearch;
            }
            else if (project.ProjectType == SchemaProjectType.Fixed)
            {
                configure = _wizardDialogViewModel.ConfigureForSimpleSearch;
            }
            ShowWizard(model, null, configure, project.ProjectFilename);
        }

        #endregion

        #region Import

        /// <summary>
        /// Imports a project file (asked for when none is given) into the projects folder and
        /// selects it.
        /// </summary>
        public async void ImportProject(string input)
        {
            var path = input;
            if (string.IsNullOrEmpty(path))
            {
                var dialog = DialogHelper.GetImportProjectDialog();
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
                path = dialog.FileName;
            }

            string libraryFile = null;
            try
            {
                libraryFile = await WizardDialogViewModel.ImportIntoLibrary(path);
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("An error occurred while importing the project \"{0}\".", path), ex);
            }
            if (libraryFile == null)
            {
                _windowManager.ShowMetroMessageBox(string.Format("The file \"{0}\" could not be imported: it is not a project file that can be read.", path));
                return;
            }
            _events.PublishOnUIThread(new RefreshProjectsMessage(libraryFile));
        }

        #endregion

        #region Runs

        /// <summary>
        /// Starts the console runner that lies beside the studio on the project file.
        /// </summary>
        public void Handle(RunProjectConsoleMessage message)
        {
            var console = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NCollectorConsole.exe");
            try
            {
                Process.Start(console, "\"" + message.ProjectFilePath + "\"");
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Unable to start the console runner \"{0}\".", console), ex);
                _windowManager.ShowMetroMessageBox(string.Format("Unable to start the console runner \"{0}\".", console));
            }
        }

        /// <summary>
        /// Runs the project on a background thread while the running screen shows it; afterwards
        /// the main screen shows the project and what the run found.
        /// </summary>
        public async void Handle(RunProjectMessage message)
        {
            if (CurrentSpider != null)
            {
                return;
            }
            var project = message.Project;
            // The project may have changed since it was loaded (preview mode turned off).
            project.Save(project.ProjectFilename);

            var spider = new WebripperSpider(project);
            CurrentSpider = spider;
            _events.PublishOnUIThread(new SpiderStateChangedMessage(SpiderState.Running));
            _modifiedDuringRun = false;
            ActivateItem(IoC.Get<IRunningProjectViewModel>());
            try
            {
                await Task.Run(() => spider.Run());
            }
            finally
            {
                _events.PublishOnUIThread(new SpiderStateChangedMessage(SpiderState.Stopped));
                CurrentSpider = null;
                ActivateItem(_mainViewModel);
                // While the wizard reconfigures the project, the list is refreshed without
                // selecting it, which would close the wizard.
                _events.PublishOnUIThread(new RefreshProjectsMessage(_modifiedDuringRun ? null : project.ProjectFilename));
                if (_closeAfterRun)
                {
                    TryClose();
                }
            }
        }

        public void Handle(UpdateProgressStateMessage message)
        {
            ProgressState = message.ProgressState;
        }

        #endregion
    }
}
