/*
 * Acts as the application shell, keeping one of the home, project or wizard screens active and
 * holding the list of projects loaded from the configured projects folder. Setting SelectedProject
 * resets and initializes the chosen project and shows the project screen; null brings back home.
 * Messages from the event aggregator drive navigation and reloads. While a load is running,
 * selection requests are parked in _toSelect and applied once the list has been refilled.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using System.Threading.Tasks;
using Caliburn.Micro;
using NCollector.Extensions;
using NCollector.Model;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;
using NCollector.Wizard.ViewModels.Interfaces;

namespace NCollector.ViewModels
{
    public class MainViewModel : Conductor<object>.Collection.OneActive,
        IMainViewModel,IHandle<GoHomeMessage>, 
        IHandleWithTask<RefreshProjectsMessage>
        ,IHandle<CancelWizardMessage>
        ,IHandle<ConfirmWizardMessage>
    {
        #region Services / Factories

        private readonly IHomeViewModel _homeViewModel;
        private readonly IProjectViewModel _projectViewModel;
        private readonly IEventAggregator _events;
        private readonly IWindowManager _windowManager;
        private readonly IWizardDialogViewModel _wizardViewModel;
        /// <summary>
        /// Backing field for SelectedProject. The setter handles Reset and Initialize calls and the
        /// screen switch.
        /// </summary>
        private PersistedProjectModel       _selectedProject;

        #endregion

        #region Constructors / Initialization

        public MainViewModel(IHomeViewModel     homeViewModel,          
            IProjectViewModel projectViewModel,
            IEventAggregator events,
            IWindowManager windowManager,
            IWizardDialogViewModel  wizardViewModel)
        {
            _homeViewModel = homeViewModel;
            _projectViewModel = projectViewModel;
            _events = events;
            _windowManager = windowManager;
            _wizardViewModel = wizardViewModel;

            // Subscribing is what lets the Handle methods below receive published messages.
            _events.Subscribe(this);
            
            Items.Add(_homeViewModel);
            Items.Add(_projectViewModel);

            ActiveItem = _homeViewModel;
        }

        #endregion

        #region Properties

        private readonly BindableCollection<PersistedProjectModel> _projects = new BindableCollection<PersistedProjectModel>();
        public BindableCollection<PersistedProjectModel> Projects
        {
            get { return _projects; }
        }

        public PersistedProjectModel SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                // The outgoing project is reset first. The incoming one is reset and then
                // initialized on every assignment, even when the same project is chosen again.
                if(_selectedProject!=null)
                    _selectedProject.Reset();
                _selectedProject = value;
                NotifyOfPropertyChange(()=>SelectedProject);
                // By Caliburn's "Can" naming convention, this guard enables or disables the
                // RemoveFromLibrary action, so it is re-raised on every change.
                NotifyOfPropertyChange(()=>CanRemoveFromLibrary);
                if (_selectedProject != null)
                {
                    _selectedProject.Reset();
                    _selectedProject.Initialize();
                    _projectViewModel.PersistedProjectModel = _selectedProject;
                    ActiveItem = _projectViewModel;
                }
                else
                {
                    ActiveItem = _homeViewModel;
                }
            }
        }

        public bool CanRemoveFromLibrary
        {
            get { return SelectedProject != null && SelectedProject.Project != null; }
        }

        #endregion

        public void RemoveFromLibrary()
        {
            if (_windowManager.ShowMetroMessageBox("Are you sure you want to remove this project from the project library (the project file will be deleted, but the downloaded files will not be touched)?", "Are you sure?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The project file is deleted first. The list entry is removed and the selection
                // cleared (which shows home) only if the delete does not throw; on failure the
                // list is unchanged and the error is logged and shown.
                var filename = SelectedProject.Project.ProjectFilename;
                try
                {
                    File.Delete(filename);
                    Projects.Remove(SelectedProject);
                    SelectedProject = null;
                }
                catch (Exception ex)
                {
                    var message = string.Format("An error occurred while trying to delete project file \"{0}\"", filename);
                    Log.ErrorMessage(message, ex);
                    _windowManager.ShowMetroMessageBox(message, "An error has occurred", MessageBoxButton.OK);
                }
            }
        }

        protected override async void OnActivate()
        {
            base.OnActivate();
            // Projects are reloaded each time this screen is activated.
            await LoadProjects();
        }

        public void ShowWizard()
        {
            ActiveItem = _wizardViewModel;
        }
        #region Implementation of IMainViewModel

        #region Implementation of IHandle<GoHomeMessage>

 
        public async Task LoadProjects()
        {    

            // While this flag is true, SetSelectedProject stores the requested path instead of
            // selecting, because the list is not complete yet.
            _isLoading = true;
            try
            {
                // The list is emptied before the await, so bound views show no projects until
                // loading finishes.
                Projects.Clear();
                Projects.AddRange(await PersistedProjectModel.LoadFromWrp(WebripperConfiguration.Instance.ProjectsFolder));
                if (_toSelect != null)
                {
                    // The flag is cleared first so that SetSelectedProject performs the selection
                    // rather than deferring it again.
                    _isLoading = false;
                    SetSelectedProject(_toSelect);
                    _toSelect = null;
                }

            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("An error occurred while reading projects from the projects folder \"{0}\"", WebripperConfiguration.Instance.ProjectsFolder), ex);
                // The message box is sent to the UI thread because this code can run after an
                // await.
                Execute.OnUIThread(
                    () => _windowManager.ShowMetroMessageBox(string.Format("Unable to load projects from the folder \"{0}\"", WebripperConfiguration.Instance.ProjectsFolder)));
                
            }
            finally
            {
                // The flag is cleared even when loading fails. In that case a pending _toSelect is
                // kept.
                _isLoading = false;
            }

        }

        /// <summary>
        /// Path of a project whose selection was requested during a load. It is used once, after
        /// the list is filled.
        /// </summary>
        private string _toSelect;
        private bool _isLoading;

        public void SetSelectedProject(string projectFilePath)
        {
            if (_isLoading)
            {
                _toSelect = projectFilePath;
                return;
            }
            // Matches project filenames ignoring case. If nothing matches, the result is null,
            // which resets the old project and shows home.
            SelectedProject = Projects.FirstOrDefault(model => model.Project.ProjectFilename.Equals(projectFilePath, StringComparison.OrdinalIgnoreCase));
        }

        public void Handle(GoHomeMessage message)
        {
            ActiveItem = _homeViewModel;
            // Clearing the selection also resets the previously selected project.
            SelectedProject = null;
        }

        #endregion

        #region Implementation of IHandle<CancelWizardMessage>

        public async Task Handle(RefreshProjectsMessage message)
        {
            // When a load is already running, the request is only recorded for selection, with no
            // second reload.
            if (_isLoading)
            {
                if (!string.IsNullOrEmpty(message.ProjectFileToSelect))
                {
                    SetSelectedProject(message.ProjectFileToSelect);
                }
                return;
            }
            // The flag is set before SetSelectedProject so that the path goes into _toSelect and
            // is applied after the reload, which lets a project file that is not yet in the list
            // be selected.
            _isLoading = true;
            if (!string.IsNullOrEmpty(message.ProjectFileToSelect))
            {
                SetSelectedProject(message.ProjectFileToSelect);
            }
            await LoadProjects();
        }

        public void Handle(CancelWizardMessage message)
        {
            // Cancelling the wizard clears the selection and returns home.
            SelectedProject = null;
            ActiveItem = _homeViewModel;
        }

        #endregion

        #region Implementation of IHandle<ConfirmWizardMessage>

        public void Handle(ConfirmWizardMessage message)
        {
            // Confirming the wizard returns home but leaves the current selection in place.
            ActiveItem = _homeViewModel;
        }

        #endregion

        #endregion

        /// <summary>
        /// Static logger used by the load and delete error paths.
        /// </summary>
        private static ILog Log = Garsalix.Utils.Log.For(typeof (MainViewModel));
    }
}
