using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Import;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using NCollector.Extensions;
using NCollector.Model;
using NCollector.ViewModels.Messages;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Wizard.ViewModels
{
    /// <summary>
    /// The wizard: conducts the pages of one project kind over the dialog's ProjectModel, one page
    /// at a time, and saves the project into the projects folder on Finish.
    /// </summary>
    public class WizardDialogViewModel : Conductor<IWizardPageViewModelBase>.Collection.OneActive, IWizardDialogViewModel
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(WizardDialogViewModel));
        private readonly IEventAggregator _events;
        private readonly IWindowManager _windowManager;
        private ProjectModel _projectModel;
        private string _title;
        private string _description;
        private string _descriptionTitle;

        public WizardDialogViewModel(IEventAggregator events, IWindowManager windowManager)
        {
            _events = events;
            _windowManager = windowManager;
        }

        #region Properties

        /// <summary>
        /// The project the pages edit.
        /// </summary>
        public ProjectModel ProjectModel
        {
            get { return _projectModel; }
            set
            {
                _projectModel = value;
                NotifyOfPropertyChange(() => ProjectModel);
            }
        }

        /// <summary>
        /// The file of the project being modified, which Finish saves over; null for a new project,
        /// which gets its own file in the projects folder.
        /// </summary>
        public string ProjectFile { get; set; }

        /// <summary>
        /// The title of the current page (set by the page).
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        /// <summary>
        /// The help text of the current page or field (set by the page).
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// The heading of the help text (set by the page).
        /// </summary>
        public string DescriptionTitle
        {
            get { return _descriptionTitle; }
            set
            {
                _descriptionTitle = value;
                NotifyOfPropertyChange(() => DescriptionTitle);
            }
        }

        /// <summary>
        /// Where the user is, for instance "Step 2 of 5".
        /// </summary>
        public string ProgressTitle
        {
            get { return string.Format("Step {0} of {1}", PageIndex + 1, Items.Count); }
        }

        private int PageIndex
        {
            get { return Items.IndexOf(ActiveItem); }
        }

        public bool CanBack
        {
            get { return PageIndex > 0; }
        }

        public bool CanNext
        {
            get { return PageIndex >= 0 && PageIndex < Items.Count - 1; }
        }

        /// <summary>
        /// The project is saved from the last page, after every page has been seen.
        /// </summary>
        public bool CanFinish
        {
            get { return PageIndex >= 0 && PageIndex == Items.Count - 1; }
        }

        #endregion

        #region Pages per project kind

        public void ConfigureForFileRip()
        {
            Configure(IoC.Get<IProjectSetupWizardViewModel>(), IoC.Get<IExtensionsWizardViewModel>(), IoC.Get<IKeywordsWizardViewModel>(),
                IoC.Get<IParserOptionsWizardViewModel>(), IoC.Get<ITranslatorOptionsWizardViewModel>());
        }

        public void ConfigureForMirror()
        {
            Configure(IoC.Get<IProjectSetupWizardViewModel>(), IoC.Get<IKeywordsWizardViewModel>(),
                IoC.Get<IParserOptionsWizardViewModel>(), IoC.Get<ITranslatorOptionsWizardViewModel>());
        }

        public void ConfigureForOfflineBrowse()
        {
            ConfigureForMirror();
        }

        public void ConfigureForSearch()
        {
            Configure(IoC.Get<ISearchWizardViewModel>(), IoC.Get<IExtensionsWizardViewModel>());
        }

        public void ConfigureForSimpleSearch()
        {
            Configure(IoC.Get<ISimpleSearchWizardViewModel>());
        }

        private void Configure(params IWizardPageViewModelBase[] pages)
        {
            Items.Clear();
            Items.AddRange(pages);
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            ActivateItem(Items[index]);
            NotifyOfPropertyChange(() => ProgressTitle);
            NotifyOfPropertyChange(() => CanBack);
            NotifyOfPropertyChange(() => CanNext);
            NotifyOfPropertyChange(() => CanFinish);
        }

        #endregion

        #region Buttons

        public void Back()
        {
            ShowPage(PageIndex - 1);
        }

        /// <summary>
        /// Moves on only when the current page agrees (it may show why not).
        /// </summary>
        public void Next()
        {
            if (ActiveItem.CanMoveToNextPage())
            {
                ShowPage(PageIndex + 1);
            }
        }

        /// <summary>
        /// Refuses while the project has errors (and shows them); otherwise saves the project over
        /// the modified project's file or as a new file in the projects folder, and announces it.
        /// </summary>
        public void Finish()
        {
            var errors = ProjectModel.GetErrors().ToList();
            if (ProjectModel.IsSearch() && ProjectModel.SelectedProvider == null)
            {
                errors.Add("Please choose a search provider.");
            }
            if (errors.Count > 0)
            {
                ShowErrors(string.Join(Environment.NewLine, errors));
                return;
            }

            var project = ProjectModel.CreateProjectfromModel(ProjectModel);
            var path = ProjectFile ?? LibraryFileFor(project);
            // A new project never replaces another one of the same name.
            if (ProjectFile == null && File.Exists(path))
            {
                ShowErrors(string.Format("There is already a project named \"{0}\" in your projects repository.", project.Name));
                return;
            }
            project.Save(path);
            Log.InfoMessage(string.Format("Saved project \"{0}\" to \"{1}\"", project.Name, path));

            _events.PublishOnUIThread(new RefreshProjectsMessage(path));
            _events.PublishOnUIThread(new ConfirmWizardMessage());
        }

        public void Cancel()
        {
            _events.PublishOnUIThread(new CancelWizardMessage());
        }

        /// <summary>
        /// Tells the user why the project can't be saved yet.
        /// </summary>
        protected virtual void ShowErrors(string errors)
        {
            _windowManager.ShowMetroMessageBox("The project can't be saved yet:" + Environment.NewLine + errors);
        }

        #endregion

        #region Project library

        /// <summary>
        /// The file a project gets in the projects folder: its name made safe for a file name.
        /// </summary>
        public static string LibraryFileFor(ProjectSchema project)
        {
            return Path.Combine(WebripperConfiguration.Instance.ProjectsFolder, FileUtils.ToSafePath(project.Name) + ".wrp");
        }

        /// <summary>
        /// Copies a project file (".wrp", or ".ndprj" of the older program) into the projects
        /// folder in the current format, and returns the new file; null when the file is of another
        /// kind or holds no project.
        /// </summary>
        public static async Task<string> ImportIntoLibrary(string path)
        {
            var extension = Path.GetExtension(path);
            if (!".wrp".Equals(extension, StringComparison.OrdinalIgnoreCase) && !".ndprj".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // An older file is not in the current format: the loader gives null and the importer
            // converts it, leaving the original file as it was.
            var project = await ProjectSchema.LoadAsync(path) ?? VersionTwoSchemaImporter.Convert(path, false);
            if (project == null)
            {
                return null;
            }
            // A project saved with "save as" holds no target folder.
            if (string.IsNullOrEmpty(project.TargetFolder))
            {
                project.TargetFolder = Path.Combine(WebripperConfiguration.Instance.DownloadsFolder, FileUtils.ToSafePath(project.Name));
            }
            var libraryFile = LibraryFileFor(project);
            project.Save(libraryFile);
            return libraryFile;
        }

        #endregion
    }
}
