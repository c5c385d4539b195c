/*
 * Shows one opened project: its settings as readable text, its downloaded files and image
 * thumbnails, and, for ReportBrowse projects, an embedded web control opened on the first level-1
 * session link. Assigning PersistedProjectModel sets Project, whose setter raises change
 * notifications for every derived property and guard and resolves the favourite icon.
 * SetDefaultView then picks a tab, and UpdateStatusBar turns that tab into a status bar state and
 * queues file or thumbnail loading on the thread pool. Run, modify, console and home actions are
 * published through the event aggregator. Grid selection reaches RowsSelected, fills
 * _selectedFiles and SelectedFile, and drives the Can guards and DeleteLinks.
 */
using Awesomium.Windows.Controls;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Spider;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using Garsalix.Wpf.BehaviorsTriggersAndConverters;
using Caliburn.Micro;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using NCollector.Extensions;
using NCollector.Helper;
using NCollector.Model;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;
using NCollector.Views;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;

namespace NCollector.ViewModels
{
	/// <summary>
	/// Caliburn.Micro binds each CanX property as the guard of the action method X, so every setter
	/// that changes a value a guard reads must raise that guard's change notification.
	/// </summary>
	public class ProjectViewModel : Screen, IProjectViewModel
	{
		private readonly IEventAggregator _events;
		private readonly IWindowManager _windowManager;
		private readonly IImageViewerViewModel _imageViewerViewModel;
		private PersistedProjectModel _persistedProjectModel;
		private ProjectSchema _project;
		/// <summary>
		/// Rows currently selected in the files grid, rebuilt by RowsSelected and read by
		/// DeleteLinks; Remove also drops entries from it.
		/// </summary>
		private readonly BindableCollection<DownloadedFileModel> _selectedFiles = new BindableCollection<DownloadedFileModel>();
		private DownloadedFileModel _selectedFile;
		/// <summary>
		/// Static, so one lock is shared by every instance; it is taken only in Remove.
		/// </summary>
		private static readonly object _lockObject = new object();
		private static ILog Log = Garsalix.Utils.Log.For(typeof(ProjectViewModel));
		/// <summary>
		/// Drives IsProjectButtonsVisible and IsAddressFieldVisible through the State setter.
		/// </summary>
		private StatusBarState _state;
		private string _favouriteIcon;
		private Uri _address;
		private ProjectView _view;
		private bool _isBusy;
		/// <summary>
		/// Embedded browser for ReportBrowse projects; null until an index page is found, and
		/// replaced and disposed by SetDefaultView.
		/// </summary>
		private WebControl _currentWebControl;
		private int _selectedTabIndex;

		public ProjectViewModel(IEventAggregator events, IWindowManager windowManager, IImageViewerViewModel imageViewerViewModel)
		{
			_events = events;
			_windowManager = windowManager;
			_imageViewerViewModel = imageViewerViewModel;
		}

		/// <summary>
		/// Example: a project named Docs last run in preview mode gives "Docs (PREVIEW)"; with no
		/// model or project the title is empty.
		/// </summary>
		public string Title
		{
			get
			{
				if (this.PersistedProjectModel != null && this.Project != null) {
					return this.PersistedProjectModel.Name + (this.Project.PreviewMode ? " (PREVIEW)" : "");
				}
				return string.Empty;
			}
		}
		public string TitleToolTip
		{ 
			get {
				if (this.PersistedProjectModel != null && !string.IsNullOrEmpty(this.PersistedProjectModel.ProjectError))
				{
					return this.PersistedProjectModel.ProjectError;
				}
				return null;
			} 
		}

		/// <summary>
		/// Returns a style resource key; the error style is chosen whenever the model carries a
		/// non-empty ProjectError.
		/// </summary>
		public string TitleStyle
		{
			get {
				if (!string.IsNullOrEmpty(this.TitleToolTip))
				{
					return "HeaderErrorLabelStyle";
				}
				return "HeaderLabelStyle";
			}
		}

		public Uri Address
		{
			get { return _address; }
			// CanOpenInDefaultBrowser reads Address, so it is re-announced with every change.
			set
			{
				_address = value; 
				NotifyOfPropertyChange(()=>Address);
				NotifyOfPropertyChange(()=>CanOpenInDefaultBrowser);
			}
		}

		public bool IsFileRipOrSearchProject
		{
			get { return Project.IsSearch() || Project.ProjectType == SchemaProjectType.FileRip; }
		}

		public void RunProjectInConsole()
		{
			_events.PublishOnUIThread(new RunProjectConsoleMessage(Project.ProjectFilename));
		}

		public bool CanRunProjectInConsole
		{
			get { return Project != null; }
		}

		/// <summary>
		/// In preview mode the user is asked first: Yes turns preview off before running, No runs
		/// again in preview mode, and Cancel returns without publishing anything.
		/// </summary>
		public void RunProject()
		{
			if(Project.PreviewMode)
			{
				var result =_windowManager.ShowMetroMessageBox(
					"The current project was last run in preview mode. Do you want to download files locally this time (preview mode will be turned off)", "Turn preview mode off", MessageBoxButton.YesNoCancel);
				if(result == MessageBoxResult.Yes)
				{
					Project.PreviewMode = false;
				}
				else if(result == MessageBoxResult.Cancel)
				{
					return;
				}
			}
			_events.PublishOnUIThread(new RunProjectMessage(Project));
		}

		public bool CanRunProject
		{
			get
			{
				return Project != null;
			}
		}

		public void ModifyProject()
		{
			_events.PublishOnUIThread(new ModifyProjectMessage(Project));
		}

		public bool CanModifyProject
		{
			get
			{
				return Project != null;
			}
		}

		/// <summary>
		/// Needs a live web control; the guard is re-evaluated from the control's AddressChanged
		/// and DocumentReady handlers set up in SetDefaultView.
		/// </summary>
		public bool CanNavigateForward
		{
			get
			{
				return Project != null && _currentWebControl != null && _currentWebControl.IsLive && _currentWebControl.CanGoForward();
			}
		}

		public void NavigateForward()
		{
			_currentWebControl.GoForward();
		}

		public bool CanNavigateBack
		{
			get
			{
				return Project != null && _currentWebControl != null && _currentWebControl.IsLive && _currentWebControl.CanGoBack();
			}
		}

		public void NavigateBack()
		{
			_currentWebControl.GoBack();
		}

		/// <summary>
		/// Only Win32Exception and FileNotFoundException are logged and shown to the user; every
		/// other exception is rethrown.
		/// </summary>
		public void OpenTargetFolder()
		{
			try
			{
				System.Diagnostics.Process.Start(this.Project.TargetFolder);
			}
			catch (Exception e)
			{
				if(e is System.ComponentModel.Win32Exception || e is System.IO.FileNotFoundException)
				{
					Log.ErrorMessage("An error occurred while opening the project folder \"{0}\".", e, this.Project.TargetFolder);
					this._windowManager.ShowMetroMessageBox("Failed to open the configured project folder \"" + this.Project.TargetFolder + "\". Make sure that it is a valid folder.");
				}
				else
				{
					throw;
				}
			}
		}

		public bool IsConsoleApplicationEnabled
		{
			get { return true; }
		}

		/// <summary>
		/// Checks the disk each time it is read, but it is announced only when Project changes, so
		/// a log created later shows up after the next Project assignment.
		/// </summary>
		public bool CanShowLogFile
		{
			get
			{
				if(Project == null)
				{
					return false;
				}
				var logFilePath = ResolveLogFileName();
				if (string.IsNullOrEmpty(logFilePath))
				{
					return false;
				}

				return File.Exists(logFilePath);
			}
		}

		public void ShowLogFile()
		{
			var logFile = ResolveLogFileName();
			try
			{
				System.Diagnostics.Process.Start(logFile);
			}
			catch (Exception e)
			{
				Log.ErrorMessage("An error occurred while displaying the log file.", e);
				this._windowManager.ShowMetroMessageBox("Failed to display the logfile in the default txt viewer for your system.");
			}
		}

		/// <summary>
		/// Puts the project log beside the logger's own file: the directory of Log.LogFilePath()
		/// joined with the path-safe project name plus ".log". Any exception is logged and an empty
		/// string returned, which callers treat as no log.
		/// </summary>
		private string ResolveLogFileName()
		{
			string logFile = string.Empty;
			try
			{
				logFile = Log.LogFilePath();
				if (string.IsNullOrEmpty(logFile))
				{
					return string.Empty;
				}

				var fileInfo = new System.IO.FileInfo(logFile);

				return System.IO.Path.Combine(fileInfo.Directory.FullName, Garsalix.Utils.FileUtils.ToSafePath(this.Project.Name) + ".log");
			}
			catch (Exception e)
			{
				Log.ErrorMessage(string.Format("An error occurred while resolving the log file location for the logger path {0}.", logFile), e);
			}
			return string.Empty;
		}

		/// <summary>
		/// The dialog suggests a file name built from the path-safe project name and is owned by
		/// the view's window; a cancelled dialog still runs the finally block, so the project ends
		/// up unchanged.
		/// </summary>
		public void SaveProjectAs()
		{
			var targetFolder = Project.TargetFolder;
			var projectFilename = Project.ProjectFilename;
			// TargetFolder is blanked only for the duration of the save so the copy is written
			// without it; Save points ProjectFilename at the copy, so both are put back.
			Project.TargetFolder = string.Empty;
			try
			{
				SaveFileDialog dialog = DialogHelper.GetSaveProjectDialog(Garsalix.Utils.FileUtils.ToSafePath(this.Project.Name));
				var result = dialog.ShowDialog(Window.GetWindow(_view));
				if (result == true)
				{
					Project.Save(dialog.FileName);
				}
			}
			finally
			{
				Project.TargetFolder = targetFolder;
				Project.ProjectFilename = projectFilename;
			}

		}

		/// <summary>
		/// The setter also toggles the busy indicator on the view directly, so it must run on the
		/// UI thread; the load methods marshal it there.
		/// </summary>
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				NotifyOfPropertyChange(() => IsBusy);
				if (_view != null)
				{
					if (_isBusy)
					{
						_view.IsBusyIndicator.Visibility = Visibility.Visible;
					}
					else
					{
						_view.IsBusyIndicator.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		public bool CanSaveProjectAs
		{
			get
			{
				return Project != null;
			}
		}

		protected StatusBarState State
		{
			get { return _state; }
			set
			{
				_state = value;
				NotifyOfPropertyChange(() => State);
				NotifyOfPropertyChange(() => IsProjectButtonsVisible);
				NotifyOfPropertyChange(() => IsAddressFieldVisible);
			}
		}

		/// <summary>
		/// Project is assigned before SetDefaultView so the tab choice sees the new project.
		/// Assigning null clears only the model, and Project keeps its previous value.
		/// </summary>
		public PersistedProjectModel PersistedProjectModel
		{
			get
			{
				return this._persistedProjectModel;
			}
			set
			{
				this._persistedProjectModel = value;
				NotifyOfPropertyChange(() => PersistedProjectModel);
				if (this._persistedProjectModel != null)
				{
					Project = this._persistedProjectModel.Project;
					SetDefaultView();
				}
				NotifyOfPropertyChange(() => Title);
				NotifyOfPropertyChange(() => TitleStyle);
				NotifyOfPropertyChange(()=>TitleToolTip);
				// Announced on every assignment of a ReportBrowse project, not only the first.
				if(_persistedProjectModel != null && _persistedProjectModel.Project.ProjectType == SchemaProjectType.ReportBrowse)
				{
					_events.PublishOnUIThread(new EmbeddedBrowserUsedMessage());
				}
			}
		}

		/// <summary>
		/// Does nothing until both the view and the model exist, which is why both OnViewLoaded and
		/// the PersistedProjectModel setter call it. ReportBrowse selects the offline tab. A search
		/// or FileRip project with an extension whose Name appears in the configured image or photo
		/// lists selects the images tab. Every other case selects the files tab.
		/// </summary>
		private void SetDefaultView()
		{
			if (_view != null && this._persistedProjectModel != null)
			{
				if(this.Project.ProjectType == SchemaProjectType.ReportBrowse)
				{
					Execute.OnUIThread(() => _view.OfflineTab.IsSelected = true);
				}
				else if((this.Project.IsSearch() || this.Project.ProjectType == SchemaProjectType.FileRip) 
					&& this.Project.DownloaderOptions.Extensions != null
					&& this.Project.DownloaderOptions.Extensions.Any(extension=>WebripperConfiguration.Instance.ImageExtensions.Contains(extension.Name) || WebripperConfiguration.Instance.PhotoExtensions.Contains(extension.Name)))
				{
					Execute.OnUIThread(() => _view.ImagesTab.IsSelected = true);
				}
				else
				{
					Execute.OnUIThread(() => _view.FilesTab.IsSelected = true);
				}
				// Execute.OnUIThread waits for the tab selection, so UpdateStatusBar reads the
				// newly selected tab.
				this.UpdateStatusBar();
				// IsOfflineBrowseProject is the ReportBrowse check, so every other project stops
				// here.
				if(!this.IsOfflineBrowseProject)
				{
					return;
				}
				SessionLink indexFile = null;
				// The repository is opened read-only on the target folder and disposed as soon as
				// the first level-1 link is read; that link is used as the index page.
				using (var repository = new SessionLinkRepository(Project.TargetFolder, ProjectRepositoryMode.ReadOnly))
				{
					indexFile = repository.LoadForLevel(1).FirstOrDefault();
				}

				if(Project.ProjectType == SchemaProjectType.ReportBrowse 
					&& _view != null)
				{
					// The old control is disposed and detached before a new one is made, and
					// Address is cleared so the address field and CanOpenInDefaultBrowser reset.
					if(_currentWebControl != null)
					{
						_currentWebControl.Dispose();
						_view.ReportBrowserContainer.Child = null;
						this.Address = null;
					}
					// A control is created only when the index file exists locally; otherwise the
					// container stays empty.
					if(indexFile != null && File.Exists(indexFile.LocalFullPath))
					{
						_currentWebControl = new WebControl
						{
							HorizontalAlignment = HorizontalAlignment.Stretch,
							VerticalAlignment = VerticalAlignment.Stretch,
							Source = new Uri(indexFile.LocalFullPath),
						};
						// Back and forward availability changes after each navigation, so both
						// events update Address and both navigation guards.
						_currentWebControl.AddressChanged += (sender, args) =>
						{
							this.Address = args.Url;
							NotifyOfPropertyChange(() => CanNavigateBack);
							NotifyOfPropertyChange(() => CanNavigateForward);
						};
						_currentWebControl.DocumentReady += (sender, args) =>
						{
							this.Address = args.Url;
							NotifyOfPropertyChange(() => CanNavigateBack);
							NotifyOfPropertyChange(() => CanNavigateForward);
						};
						_view.ReportBrowserContainer.Child = _currentWebControl;
					}
				}
			}
		}

		/// <summary>
		/// The navigation guards are re-announced once the view is known, and SetDefaultView covers
		/// a model that was assigned before the view loaded.
		/// </summary>
		protected override void OnViewLoaded(object view)
		{
			_view = view as ProjectView;
			base.OnViewLoaded(view);
			if (_view != null)
			{
				NotifyOfPropertyChange(() => CanNavigateBack);
				NotifyOfPropertyChange(() => CanNavigateForward);
			}
			SetDefaultView();
		}

		/// <summary>
		/// Every change recomputes the status bar, and on the files or images tab that queues a new
		/// load.
		/// </summary>
		public int SelectedTabIndex
		{
			get { return _selectedTabIndex; }
			set
			{
				_selectedTabIndex = value;
				NotifyOfPropertyChange(() => SelectedTabIndex);
				this.UpdateStatusBar();
			}
		}

		/// <summary>
		/// The files tab queues LoadFiles and the images tab queues LoadThumbNails on the thread
		/// pool, and each selection of those tabs queues another load. Any other selection falls
		/// back to the Project state.
		/// </summary>
		private void UpdateStatusBar()
		{
			if (_view == null)
			{
				return;
			}
			if(this._view.OfflineTab.IsSelected)
			{
				this.State = StatusBarState.OfflineBrowser;
			}
			else if(this._view.FilesTab.IsSelected)
			{
				this.State = StatusBarState.Project;
				if(this.PersistedProjectModel != null)
				{
					ThreadPool.QueueUserWorkItem(LoadFiles);
				}
			}
			else if (this._view.ImagesTab.IsSelected)
			{
				this.State = StatusBarState.ImageBrowser;
				if (this.PersistedProjectModel != null)
				{
					ThreadPool.QueueUserWorkItem(LoadThumbNails);
				}
			}
			else
			{
				this.State = StatusBarState.Project;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; IsBusy is set through Execute.OnUIThread because its
		/// setter touches view elements.
		/// </summary>
		public void LoadThumbNails(object state)
		{
			Execute.OnUIThread(() => IsBusy = true);
			this.PersistedProjectModel.LoadThumbNails();
			Execute.OnUIThread(() => IsBusy = false);
		}

		public void LoadFiles(object state)
		{
			Execute.OnUIThread(() => IsBusy = true);
			this.PersistedProjectModel.LoadFiles();
			Execute.OnUIThread(() => IsBusy = false);
		}

		/// <summary>
		/// Non-DownloadedFileModel rows are skipped. Example: three rows with one foreign item
		/// leave two in the list, and SelectedFile becomes the first of them. An empty selection
		/// clears the list but leaves SelectedFile as it was.
		/// </summary>
		public void RowsSelected(IList selectedRows)
		{
			this._selectedFiles.Clear();
			foreach (var selectedRow in selectedRows)
			{
				if (selectedRow is DownloadedFileModel)
				{
					this._selectedFiles.Add((DownloadedFileModel)selectedRow);
				}
			}
			if (this._selectedFiles.Count > 0)
			{
				SelectedFile = this._selectedFiles[0];
			}
		}

		/// <summary>
		/// After notifying every dependent property, the favourite icon is taken from the project's
		/// FavoriteIcon if that file exists, otherwise from the spider's favourite icon file name
		/// in the target folder. FavouriteIcon becomes null when neither file exists. A null
		/// project leaves the icon unchanged.
		/// </summary>
		public ProjectSchema Project
		{
			get { return this._project; }
			set 
			{
				this._project = value;
				NotifyOfPropertyChange(()=>Project);
				NotifyOfPropertyChange(() => ProjectExists);
				NotifyOfPropertyChange(() => IsOfflineBrowseProject);
				NotifyOfPropertyChange(() => UrlsFormatted);
				NotifyOfPropertyChange(() => DomainRestrictionsFormatted);
				NotifyOfPropertyChange(() => ExtensionsFormatted);
				NotifyOfPropertyChange(() => ProjectType);
				NotifyOfPropertyChange(() => KeywordsFormatted);
				NotifyOfPropertyChange(() => FiltersFormatted);
				NotifyOfPropertyChange(() => ImageDimensionsFormatted);
				NotifyOfPropertyChange(() => FileSizesFormatted);
				NotifyOfPropertyChange(() => CanSaveProjectAs);
				NotifyOfPropertyChange(() => CanShowLogFile);
				NotifyOfPropertyChange(() => CanRunProject);
				NotifyOfPropertyChange(() => CanRunProjectInConsole);
				NotifyOfPropertyChange(() => CanModifyProject);
				NotifyOfPropertyChange(() => CanNavigateBack);
				NotifyOfPropertyChange(() => CanNavigateForward);
				NotifyOfPropertyChange(() => IsFileRipOrSearchProject);
				if(_project != null)
				{
					var favoriteIconFile = _project.FavoriteIcon;
					if (string.IsNullOrEmpty(favoriteIconFile) || !File.Exists(favoriteIconFile))
					{
						favoriteIconFile = Path.Combine(_project.TargetFolder, WebripperSpider.FavouriteIconFileName);
					}
					else
					{
						favoriteIconFile = _project.FavoriteIcon;
					}
					if (File.Exists(favoriteIconFile))
					{
						this.FavouriteIcon = favoriteIconFile;
					}
					else
					{
						this.FavouriteIcon = null;
					}
				}
			}
		}

		public string UrlsFormatted
		{
			get
			{
				return Project == null ? "" : string.Join("\n", Project.Urls.Select(FormatUrl));
			}
		}

		/// <summary>
		/// Appends " (authenticated)" when either cookie or HTTP authentication is configured for
		/// the URL.
		/// </summary>
		private string FormatUrl(UrlDefinition definition)
		{
			return definition.Url + (definition.CookieAuthentication != null || definition.HttpAuthentication != null ? " (authenticated)":"");
		}

		public string DomainRestrictionsFormatted
		{
			get
			{
				if (Project == null||
					Project.DomainRestrictions == null)
				{
					return "";
				}
				return string.Join("\n", Project.DomainRestrictions.Select(FormatDomainRestriction));
			}
		}

		/// <summary>
		/// Example: an Exclude restriction "forum" with level input "2-3" that is enabled for
		/// embedded content gives "Exclude forum on level(s) 2-3, enabled for embedded". Include
		/// restrictions get no prefix, and an empty level input adds no level text.
		/// </summary>
		private string FormatDomainRestriction(DomainRestriction restriction)
		{
			StringBuilder sb = new StringBuilder();
			if(restriction.IncludeExclude == IncludeExclude.Exclude)
			{
				sb.Append("Exclude ");
			}
			sb.Append(restriction.UriExpression);
			if(!string.IsNullOrEmpty(restriction.Level.OriginalInput))
			{
				sb.Append(" on level(s) " + restriction.Level.OriginalInput);
			}
			if(restriction.EnabledForEmbedded)
			{
				sb.Append(", enabled for embedded");
			}
			return sb.ToString();
		}

		public string ExtensionsFormatted
		{
			get
			{
				if (Project == null ||
					!Project.DownloaderOptions.HasExtensions())
				{
					return string.Empty;
				}
				return string.Join("\n", Project.DownloaderOptions.Extensions.Select(FormatExtension));
			}
		}

		/// <summary>
		/// Example: extension "pdf" with level input "1" gives "pdf on level(s) 1".
		/// </summary>
		private string FormatExtension(Extension extension)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(extension.Name);

			if (!string.IsNullOrEmpty(extension.Level.OriginalInput))
			{
				sb.Append(" on level(s) " + extension.Level.OriginalInput );
			}
			return sb.ToString();
		}

		public string KeywordsFormatted
		{
			get
			{
				if (Project == null ||
					!Project.HasKeywords())
				{
					return string.Empty;
				}
				return string.Join("\n", Project.KeywordFilters.Select(FormatKeyword));
			}
		}

		/// <summary>
		/// Only FileRip and search projects show dimension limits, using the restriction's Dump
		/// text; other project types give an empty string.
		/// </summary>
		public string ImageDimensionsFormatted
		{
			get
			{
				if(Project.ProjectType == SchemaProjectType.FileRip || Project.IsSearch())
				{
					if (Project.DownloaderOptions.ImageDimensionRestriction != null)
					{
						return Project.DownloaderOptions.ImageDimensionRestriction.Dump();
					}
				}
				return string.Empty;
			}
		}

		public string FileSizesFormatted
		{
			get
			{
				if (Project.IsSearch() || Project.ProjectType == SchemaProjectType.FileRip)
				{
					if (Project.DownloaderOptions.SizeRestriction != null)
					{
						return Project.DownloaderOptions.SizeRestriction.Dump();
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The include or exclude value keeps its enum casing, while the fragment and filter mode
		/// are lowercased. The level suffix is added only when a level input was given.
		/// </summary>
		private string FormatKeyword(KeywordFilter filter)
		{
			return filter.IncludeExclude + " keyword \"" + filter.Keyword + "\" in the " + filter.UrlFragment.ToString().ToLower() + " fragment of " + filter.FilterMode.ToString().ToLower() + " links" + (String.IsNullOrEmpty(filter.LevelRange.OriginalInput) ? "" : (" on level(s) " + filter.LevelRange.OriginalInput));
		}

		/// <summary>
		/// Only the Return key starts a search; other keys are ignored.
		/// </summary>
		public void ExecuteFilterView(KeyEventArgs keyArgs)
		{
			if (keyArgs.Key == Key.Return)
			{
				this.SearchFiles();
			}
		}

		public void SearchFiles()
		{
			this.PersistedProjectModel?.Search();
		}

		public string FiltersFormatted
		{
			get
			{
				if (Project == null ||
					!Project.HasHtmlFilters())
				{
					return string.Empty;
				}
				return string.Join("\n", Project.HtmlFilters.Select(FormatFilter));
			}
		}

		private string FormatFilter(HtmlFilter filter)
		{
			return "Filter using xpath expression \"" + filter.XPath + "\" on level " + filter.LevelRange.OriginalInput;
		}

		/// <summary>
		/// Shows the enum's description text rather than its member name.
		/// </summary>
		public string ProjectType { get { return Project.ProjectType.DescriptionValueFor(); } }

		public bool IsOfflineBrowseProject
		{
			get { return _project != null && _project.ProjectType == SchemaProjectType.ReportBrowse; }
		}

		private ImageFileModel _selectedImage;

		/// <summary>
		/// Re-announces the four image guards, which all read the selected image.
		/// </summary>
		public ImageFileModel SelectedImage
		{
			get { return _selectedImage; }
			set 
			{
				_selectedImage = value;
				NotifyOfPropertyChange(()=>SelectedImage);
				NotifyOfPropertyChange(() => CanOpenImageReferringUri);
				NotifyOfPropertyChange(() => CanOpenImageSourceUri);
				NotifyOfPropertyChange(() => CanOpenImageInAssociatedApplication);
				NotifyOfPropertyChange(() => CanOpenImageDirectory);
			}
		}

		/// <summary>
		/// Re-announces the five file guards, which all read the selected file.
		/// </summary>
		public DownloadedFileModel SelectedFile
		{
			get { return _selectedFile; }
			set
			{
				_selectedFile = value;
				NotifyOfPropertyChange(() => SelectedFile);
				NotifyOfPropertyChange(() => CanOpenReferringUri);
				NotifyOfPropertyChange(() => CanOpenSourceUri);
				NotifyOfPropertyChange(() => CanOpenDownloadedFile);
				NotifyOfPropertyChange(() => CanOpenLinkDirectory);
				NotifyOfPropertyChange(() => CanOpenSpiderPath);
			}
		}

		/// <summary>
		/// The Default state hides both the project buttons and the address field.
		/// </summary>
		public void GoHome()
		{
			_events.PublishOnUIThread(new GoHomeMessage());
			State = StatusBarState.Default;
		}

		public bool ProjectExists
		{
			get { return _project != null; }
		}

		/// <summary>
		/// The shared viewer gets the chosen image, its position in ImageFiles (-1 if it is not
		/// there) and the whole list, so it can step through the images.
		/// </summary>
		public void ViewImage(ImageFileModel imageModel)
		{
			_imageViewerViewModel.CurrentImageModel = imageModel;
			_imageViewerViewModel.FileIndex = PersistedProjectModel.ImageFiles.IndexOf(imageModel);
			_imageViewerViewModel.AllImages = PersistedProjectModel.ImageFiles;
			this._windowManager.ShowWindow(_imageViewerViewModel);
		}

		/// <summary>
		/// Opening is allowed only for a selected image whose status is Downloaded.
		/// </summary>
		public bool CanOpenImageInAssociatedApplication
		{
			get { return this.SelectedImage != null && this.SelectedImage.Status == SessionLinkStatus.Downloaded; }
		}

		public void OpenImageInAssociatedApplication()
		{
			OpenLinkInAssociatedApplication(this.SelectedImage);
		}

		public bool CanOpenDownloadedFile
		{
			get { return this.SelectedFile != null && this.SelectedFile.Status == SessionLinkStatus.Downloaded; }
		}

		public void OpenDownloadedFile()
		{
			OpenLinkInAssociatedApplication(this.SelectedFile);
		}

		/// <summary>
		/// A null model or a file missing from disk does nothing. Only Win32Exception from the
		/// shell launch is caught, logged and shown.
		/// </summary>
		private void OpenLinkInAssociatedApplication(DownloadedFileModel fileModel)
		{
			if (fileModel != null && File.Exists(fileModel.FullPath))
			{
				try
				{
					System.Diagnostics.Process.Start(fileModel.FullPath);
				}
				catch (Win32Exception e)
				{
					Log.ErrorMessage("An error occurred when trying to open the file \"{0}\".", e, fileModel.FullPath);
					this._windowManager.ShowMetroMessageBox("Unable to open the file \"" + fileModel.FullPath + "\".");
				}
			}
		}

		public void OpenImageDirectory()
		{
			OpenLinkDirectory(this.SelectedImage);
		}

		public bool CanOpenImageDirectory
		{
			get { return this.SelectedImage != null && this.SelectedImage.Status == SessionLinkStatus.Downloaded; }
		}

		public bool CanOpenLinkDirectory
		{
			get { return this.SelectedFile != null && this.SelectedFile.Status == SessionLinkStatus.Downloaded; }
		}

		public void OpenLinkDirectory()
		{
			OpenLinkDirectory(this.SelectedFile);
		}

		/// <summary>
		/// Opens the folder that contains the file through the shell; a Win32Exception is logged
		/// and reported with the folder path.
		/// </summary>
		public void OpenLinkDirectory(DownloadedFileModel fileModel)
		{
			if(fileModel != null)
			{
				string targetDirectory = string.Empty;
				try
				{
					targetDirectory = Path.GetDirectoryName(fileModel.FullPath);
					System.Diagnostics.Process.Start(targetDirectory);
				}
				catch (Win32Exception e)
				{
					Log.ErrorMessage("An error occurred when trying to open the directory \"{0}\".", e, targetDirectory);
					this._windowManager.ShowMetroMessageBox("Unable to open the folder \"" + targetDirectory + "\".");
				}
			}
		}

		public bool CanOpenSourceUri
		{
			get { return this.SelectedFile != null && !String.IsNullOrEmpty(this.SelectedFile.SourceUri); }
		}

		public void OpenSourceUri()
		{
			WebPageSpawner.SpawnWebpage(this.SelectedFile.SourceUri);
		}

		public bool CanOpenImageSourceUri
		{
			get { return this.SelectedImage != null && !String.IsNullOrEmpty(this.SelectedImage.SourceUri); }
		}

		public void OpenImageSourceUri()
		{
			WebPageSpawner.SpawnWebpage(this.SelectedImage.SourceUri);
		}

		public bool CanOpenReferringUri
		{
			get { return this.SelectedFile != null && !String.IsNullOrEmpty(this.SelectedFile.Referrer); }
		}

		public void OpenReferringUri()
		{
			WebPageSpawner.SpawnWebpage(this.SelectedFile.Referrer);
		}

		public bool CanOpenImageReferringUri
		{
			get { return this.SelectedImage != null && !String.IsNullOrEmpty(this.SelectedImage.Referrer); }
		}

		public void OpenImageReferringUri()
		{
			WebPageSpawner.SpawnWebpage(this.SelectedImage.Referrer);
		}

		/// <summary>
		/// Walks the referrer chain backwards from the selected file. It repeatedly finds the
		/// downloaded file whose SourceUri matches the current Referrer, ignoring case. It stops
		/// when there is no referrer, no match, or the referrer is already in the path, which ends
		/// cycles. Example: C referred by B, B by A, A without referrer gives [C, B, A], reversed
		/// to show A, B, C one per line. An unmatched referrer is not added.
		/// </summary>
		public void OpenSpiderPath()
		{
			List<string> spiderPath = new List<string>();

			spiderPath.Add(this.SelectedFile.SourceUri);
			var currentFile = this.SelectedFile;
			while(currentFile != null && !String.IsNullOrEmpty(currentFile.Referrer) && !spiderPath.Contains(currentFile.Referrer, StringComparer.OrdinalIgnoreCase))
			{
				currentFile = this.PersistedProjectModel.DownloadedFiles.FirstOrDefault(model => model.SourceUri.Equals(currentFile.Referrer, StringComparison.OrdinalIgnoreCase));
				if (currentFile != null)
				{
					spiderPath.Add(currentFile.SourceUri);
				}
			}
			spiderPath.Reverse();

			this._windowManager.ShowMetroMessageBox(string.Join(Environment.NewLine, spiderPath));
		}

		public bool CanOpenSpiderPath
		{
			get { return this.SelectedFile != null; }
		}

		public bool CanOpenInDefaultBrowser
		{
			get { return this.Address != null; }
		}

		public void OpenInDefaultBrowser()
		{
			if (this.Address != null)
			{
				WebPageSpawner.SpawnWebpage(this.Address.AbsoluteUri);
			}
		}

		public bool IsAddressFieldVisible { get { return State == StatusBarState.OfflineBrowser; } }

		/// <summary>
		/// Every state except Default shows the project buttons.
		/// </summary>
		public bool IsProjectButtonsVisible { get { return State == StatusBarState.ImageBrowser || State == StatusBarState.Project || State == StatusBarState.OfflineBrowser; } }

		/// <summary>
		/// Set only from the Project setter, and FavoriteIconExist is re-announced with it.
		/// </summary>
		public string FavouriteIcon
		{
			get { return _favouriteIcon; }
			private set
			{
				_favouriteIcon = value;
				NotifyOfPropertyChange(()=>FavouriteIcon);
				NotifyOfPropertyChange(() => FavoriteIconExist);
			}
		}

		public bool FavoriteIconExist { get { return !String.IsNullOrEmpty(FavouriteIcon); } }

		/// <summary>
		/// After confirmation, only files present on disk are deleted. An IOException on one file
		/// is logged and shown, and the loop moves on. Deleted models are removed after the loop
		/// because Remove changes _selectedFiles, which cannot be modified while it is being
		/// enumerated. Models whose files were already missing stay listed.
		/// </summary>
		public void DeleteLinks()
		{
			IList<DownloadedFileModel> deletedLinks = new List<DownloadedFileModel>();
			if (_selectedFiles != null && _selectedFiles.Count > 0)
			{
				string message = string.Format("Are you sure you want to delete {0} selected files from disk?", _selectedFiles.Count);
				if (_windowManager.ShowMetroMessageBox(message, "Delete files", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					foreach (DownloadedFileModel selectedFile in _selectedFiles)
					{
						if (File.Exists(selectedFile.FullPath))
						{
							try
							{
								File.Delete(selectedFile.FullPath);
								deletedLinks.Add(selectedFile);
							}
							catch (IOException ex)
							{
								Log.ErrorMessage(string.Format("An error occurred while deleting the file \"{0}\".", selectedFile.FullPath), ex);
								this._windowManager.ShowMetroMessageBox("An error occurred while deleting the file \"" + selectedFile.FullPath + "\".");
							}
						}
					}
				}
			}
			for (int i = deletedLinks.Count - 1; i >= 0; i--)
			{
				Remove(deletedLinks[i]);
			}
		}

		/// <summary>
		/// Removes the model from the project's downloaded list and from the current selection
		/// under the shared lock.
		/// </summary>
		public void Remove(DownloadedFileModel file)
		{
			lock (_lockObject)
			{
				_persistedProjectModel.DownloadedFiles.Remove(file);
				if (_selectedFiles.Contains(file))
				{
					_selectedFiles.Remove(file);
				}
			}
		}
	}
}
