/*
 * Runs one wizard page where the user builds a project's start addresses, allowed-domain
 * expressions, target folder and authentication, editing the ProjectModel inherited from the base
 * page. OnActivate fills the address field, Add and Import clean up addresses, add them to
 * ProjectModel.Urls and derive a domain restriction for each, and OnDeactivate commits any address
 * still typed in the field before saving the recent-address list. The Can* properties act as
 * Caliburn.Micro guards for the same-named actions, so every setter that changes a selection
 * raises change notifications for the guards that depend on it. The view captured in OnViewLoaded
 * is used to refocus input fields, so those actions need the view to be loaded first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils;
using Garsalix.Utils.Security;
using Garsalix.Utils.Interfaces;
using Caliburn.Micro;
using NCollector.Extensions;
using NCollector.Model;
using NCollector.Properties;
using NCollector.ViewModels.Interfaces;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollector.Wizard.Views;
using NCollectorStudio.ProjectSchema.v01;
using Action = System.Action;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace NCollector.Wizard.ViewModels
{
    public class ProjectSetupWizardViewModel : WizardPageViewModelBase, IProjectSetupWizardViewModel
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only the wizard dialog and authentication browser view models are checked for null; the
        /// other dependencies are stored as given and are first dereferenced when a command or
        /// navigation check uses them.
        /// </summary>
        public ProjectSetupWizardViewModel(IWizardDialogViewModel wizardDialogViewModel, IAuthenticationBrowserViewModel authenticationBrowserViewModel, IWindowManager windowManager, IImportUrlsViewModel importUrlsViewModel, IMainViewModel mainViewModel)
            : base(wizardDialogViewModel)
        {
            if (wizardDialogViewModel == null)
            {
                throw new ArgumentNullException("wizardDialogViewModel");
            }

            if (authenticationBrowserViewModel == null)
            {
                throw new ArgumentNullException("authenticationBrowserViewModel");
            }

            _wizardDialogViewModel = wizardDialogViewModel;
            _authenticationBrowserViewModel = authenticationBrowserViewModel;
            _windowManager = windowManager;
            _importUrlsViewModel = importUrlsViewModel;
            _mainViewModel = mainViewModel;

            // Starting with an empty model hooks its change handler through the setter, so
            // CanAddDomainExpression can be evaluated as soon as the view binds.
            CurrentDomainExpression = new ProjectAllowedDomainModel();
        }

        protected override void OnViewLoaded(object view)
        {
            // The field stays null if the view is of another type, and the Focus calls in the add
            // and edit actions depend on it.
            _view = view as ProjectSetupWizardView;

            base.OnViewLoaded(view);
        }
        #endregion

        #region Fields

        private readonly IAuthenticationBrowserViewModel _authenticationBrowserViewModel;

        private readonly IWindowManager _windowManager;
        private readonly IImportUrlsViewModel _importUrlsViewModel;
        private readonly IMainViewModel _mainViewModel;
        private readonly IWizardDialogViewModel _wizardDialogViewModel;

        private string _currentUrl;
        private ProjectAllowedDomainModel _currentDomainExpression;

        private ProjectAllowedDomainModel _selectedDomainRestriction;

        private ProjectUrlModel _selectedUrl;
        private ProjectSetupWizardView _view;
        /// <summary>
        /// One logger is shared by all instances; Import uses it to record failures when it derives
        /// a domain expression.
        /// </summary>
        private static readonly ILog Log = Garsalix.Utils.Log.For(typeof(ProjectSetupWizardViewModel));

        #endregion

        #region Properties

        public IEnumerable<RecentUrl> RecentUrls
        {
            // The list is read from the configuration singleton on every get; OnActivate raises a
            // change notification so the view reloads it after OnDeactivate has updated it.
            get { return WebripperConfiguration.Instance.RecentUrls; }
        }

        public string CurrentUrl
        {
            get { return _currentUrl; }
            set
            {
                _currentUrl = value;
                NotifyOfPropertyChange(() => CurrentUrl);
            }
        }

        public ProjectAllowedDomainModel CurrentDomainExpression
        {
            get { return _currentDomainExpression; }
            set
            {
                _currentDomainExpression = value;
                this.NotifyOfPropertyChange(() => CurrentDomainExpression);
                this.NotifyOfPropertyChange(() => CanAddDomainExpression);

                if (_currentDomainExpression != null)
                {
                    // The handler makes each edit to the new model's properties re-run the
                    // CanAddDomainExpression check; the handler is attached to each model assigned
                    // here.
                    _currentDomainExpression.PropertyChanged += (sender, args) => NotifyOfPropertyChange(() => CanAddDomainExpression);
                }
            }
        }

        public ProjectAllowedDomainModel SelectedDomainRestriction
        {
            get { return _selectedDomainRestriction; }
            set
            {
                // The three guards that read the selection are refreshed together, so the Remove,
                // Add and Edit buttons track the list.
                _selectedDomainRestriction = value;
                this.NotifyOfPropertyChange(() => SelectedDomainRestriction);
                this.NotifyOfPropertyChange(() => CanRemoveDomainExpression);
                this.NotifyOfPropertyChange(() => CanAddDomainExpression);
                this.NotifyOfPropertyChange(() => CanEditDomainExpression);
            }
        }

        public void Add()
        {
            AddCurrentUrlToProjectModel();
        }

        public void EditDomainExpression()
        {
            // Editing is done by copying the selected entry into the input model and then taking
            // the original out of the list; the user puts it back with AddDomainExpression. This
            // requires a non-null selection, which CanEditDomainExpression ensures when the action
            // is invoked through the guard.
            CurrentDomainExpression = new ProjectAllowedDomainModel
            {
                IncludeExclude = this.SelectedDomainRestriction.IncludeExclude, 
                AllLevels = this.SelectedDomainRestriction.AllLevels, 
                LevelExpression = this.SelectedDomainRestriction.LevelExpression, 
                UriExpression = this.SelectedDomainRestriction.UriExpression, 
                EnabledForEmbedded = this.SelectedDomainRestriction.EnabledForEmbedded
            };

            // Removal comes after the copy because the initializer above still reads from the
            // selected entry.
            ProjectModel.DomainRestrictions.Remove(this.SelectedDomainRestriction);

            _view._currentDomainExpressionField.Focus();
        }

        public bool CanEditDomainExpression
        {
            get { return ProjectModel.IsDomainRestricted && SelectedDomainRestriction != null; }
        }

        public void AddDomainExpression()
        {
            CurrentDomainExpression.UriExpression = CurrentDomainExpression.UriExpression.Trim();
            if (CurrentDomainExpression.UriExpression.StartsWith("http://"))
                CurrentDomainExpression.UriExpression = CurrentDomainExpression.UriExpression.Remove(0, 7);
            else if (CurrentDomainExpression.UriExpression.StartsWith("https://"))
                CurrentDomainExpression.UriExpression = CurrentDomainExpression.UriExpression.Remove(0, 8);
            else if (CurrentDomainExpression.UriExpression.StartsWith("ftp://"))
                CurrentDomainExpression.UriExpression = CurrentDomainExpression.UriExpression.Remove(0, 6);

            // Duplicates are found with the model's comparer. If a duplicate is found, the input
            // keeps its text; the field is reset to a fresh model only after a successful add.
            if (!ProjectModel.DomainRestrictions.Contains(CurrentDomainExpression, ProjectAllowedDomainModel.ProjectAllowedDomainModelComparer))
            {
                ProjectModel.DomainRestrictions.Add(CurrentDomainExpression);
                CurrentDomainExpression = new ProjectAllowedDomainModel();
            }

            _view._currentDomainExpressionField.Focus();
        }

        public bool CanAddDomainExpression
        {
            // Needs domain restriction to be on and some non-blank text; blank or whitespace input
            // leaves the button disabled.
            get { return ProjectModel.IsDomainRestricted && CurrentDomainExpression != null && !String.IsNullOrWhiteSpace(CurrentDomainExpression.UriExpression); }
        }

        protected override void OnActivate()
        {
            _wizardDialogViewModel.Title = "Project Setup";

            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_PROJECTSETUP_GENERAL;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_PROJECTSETUP_GENERAL_TITLE;

            NotifyOfPropertyChange(() => RecentUrls);

            // With exactly one address, the field shows it for editing; otherwise it starts as
            // "http://".
            if (ProjectModel.Urls.Count == 1)
            {
                CurrentUrl = ProjectModel.Urls[0].Url;
            }
            else
            {
                CurrentUrl = "http://";
            }

            base.OnActivate();
        }

        public override string DownloadQueryValue
        {
            get { return "setup"; }
        }

        public void SelectFolder()
        {
            // The folder picker opens at the configured downloads folder. A cancelled dialog
            // leaves TargetFolder unchanged.
            var dlg = new FolderBrowserDialog { SelectedPath = WebripperConfiguration.Instance.DownloadsFolder };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // A folder is accepted only if the current user can write to it; otherwise a
                // message appears and the previous TargetFolder stays.
                if (CurrentUserPermissions.HasCurrentUserWritePermissionsToFolder(dlg.SelectedPath))
                {
                    ProjectModel.TargetFolder = dlg.SelectedPath;
                }
                else
                {
                    _windowManager.ShowMetroMessageBox(Resources.MISSING_FOLDER_PERMISSION);
                }
            }
        }

        public void SetDescription(string description)
        {
            _wizardDialogViewModel.Description = description;
        }

        public void SetDescriptionResource(string resourceKey)
        {
            // The text and its heading are looked up under the key and under the key plus
            // "_TITLE"; for example, "WIZ_X" reads "WIZ_X" and "WIZ_X_TITLE" in the current
            // resource culture.
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }
        #endregion

        public void RemoveUrl()
        {
            // Every entry flagged IsSelected is removed, so multi-selection works; ToList takes a
            // snapshot first so the collection is not changed while it is enumerated.
            foreach (
                var model in
                    ProjectModel.Urls.Where(model => model.IsSelected).ToList())
            {
                ProjectModel.Urls.Remove(model);
            }

            // Selection moves to the first remaining entry, or to null when the list is empty, and
            // the setter refreshes the guards.
            SelectedUrl = ProjectModel.Urls.Count > 0 ? ProjectModel.Urls[0] : null;
        }

        public void Import()
        {
            var shellViewModel = IoC.Get<IShellViewModel>();
            try
            {
                // The overlay covers the shell while the import dialog is open; the finally block
                // hides it on every path, including the early return and exceptions.
                shellViewModel.ShowOverlay();
                var dr = _windowManager.ShowDialog(_importUrlsViewModel);
                // A null dialog result counts as accepted here because of the default of true,
                // unlike in Authenticate.
                if (dr.GetValueOrDefault(true))
                {
                    if (string.IsNullOrEmpty(_importUrlsViewModel.Urls)) return;
                    var sb = new StringBuilder();
                    string newUrl;

                    using (var stringReader = new StringReader(_importUrlsViewModel.Urls))
                    {
                        while ((newUrl = stringReader.ReadLine()) != null)
                        {
                            newUrl = newUrl.Trim();
                            if (newUrl.Length > 0 && !newUrl.Equals("http://", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!newUrl.Contains("://"))
                                {
                                    newUrl = "http://" + newUrl;
                                }

                                if (!UrlUtil.IsValidUrl(newUrl))
                                {
                                    sb.AppendLine("Invalid url: " + newUrl);
                                    continue;
                                }

                                // check duplicates
                                if (ProjectModel.Urls.FirstOrDefault(model => model.Url.Equals(newUrl, StringComparison.OrdinalIgnoreCase)) != null) continue;

                                ProjectModel.Urls.Add(new ProjectUrlModel(newUrl));
                                try
                                {
                                    var newUri = new Uri(newUrl);
                                    string host = newUri.Host;
                                    string restrictionUri = host;
                                    var newRestrictionSplit = host.Split(
                                        new[]
                                        {
                                            '.'
                                        });

                                    if (newRestrictionSplit.Length == 3)
                                    {
                                        restrictionUri = "*" + host.Substring(host.IndexOf(".", StringComparison.Ordinal));
                                    }
                                    else if (newRestrictionSplit.Length == 2)
                                    {
                                        restrictionUri = "*." + host;
                                    }

                                    var domainModel = new ProjectAllowedDomainModel
                                    {
                                        UriExpression = restrictionUri
                                    };

                                    if (!ProjectModel.DomainRestrictions.Contains(domainModel, ProjectAllowedDomainModel.ProjectAllowedDomainModelComparer))
                                    {
                                        ProjectModel.DomainRestrictions.Add(domainModel);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is only logged; the address added above stays
                                    // in the list.
                                    Log.ErrorMessage(string.Format("Unable to add domain expression to the allowed domains list for source address \"{0}\"", newUrl), ex);
                                }
                            }
                        }
                    }

                    // Invalid lines are collected during the loop and shown together in one
                    // message at the end, instead of stopping the import.
                    var validationErrors = sb.ToString();
                    if (!string.IsNullOrEmpty(validationErrors))
                    {
                        _windowManager.ShowMetroMessageBox("Validation errors during import:\r\n" + validationErrors);
                    }
                }
            }
            finally
            {
                shellViewModel.HideOverlay();
            }
        }

        public void RemoveDomainExpression()
        {
            // Removes every entry flagged IsSelected, using the same snapshot-then-remove pattern
            // as RemoveUrl.
            foreach (
                var model in
                    ProjectModel.DomainRestrictions.Where(model => model.IsSelected).ToList())
            {
                ProjectModel.DomainRestrictions.Remove(model);
            }

            // Selection falls back to the first remaining expression, or to null, which disables
            // CanRemoveDomainExpression.
            SelectedDomainRestriction = ProjectModel.DomainRestrictions.Count > 0 ? ProjectModel.DomainRestrictions[0] : null;
        }

        public bool CanRemoveDomainExpression
        {
            get { return SelectedDomainRestriction != null; }
        }

        public ProjectUrlModel SelectedUrl
        {
            get { return _selectedUrl; }
            set
            {
                _selectedUrl = value;
                NotifyOfPropertyChange(() => SelectedUrl);
                NotifyOfPropertyChange(() => CanAuthenticate);
                NotifyOfPropertyChange(() => CanRemoveUrl);
            }
        }

        public bool CanAuthenticate
        {
            get { return SelectedUrl != null; }
        }

        public bool CanRemoveUrl
        {
            get { return SelectedUrl != null; }
        }

        public void Authenticate()
        {
            // A non-null SelectedUrl is required, and CanAuthenticate gives that. A null dialog
            // result counts as cancelled here, so nothing changes.
            _authenticationBrowserViewModel.Url = SelectedUrl.Url;
            if (_windowManager.ShowDialog(_authenticationBrowserViewModel).GetValueOrDefault())
            {
                // A user name means HTTP authentication with the returned credentials; otherwise
                // the address switches to cookie authentication.
                if (!string.IsNullOrEmpty(_authenticationBrowserViewModel.UserName))
                {
                    SelectedUrl.AuthenticationMode = AuthenticationType.HttpAuthentication;
                    SelectedUrl.Username = _authenticationBrowserViewModel.UserName;
                    SelectedUrl.Password = _authenticationBrowserViewModel.Password;
                }
                else
                {
                    SelectedUrl.AuthenticationMode = AuthenticationType.CookieAuthentication;

                    if (!string.IsNullOrEmpty(_authenticationBrowserViewModel.Cookie))
                    {
                        // An existing cookie string is replaced only when the dialog returned a
                        // non-empty cookie.
                        SelectedUrl.CookieString = _authenticationBrowserViewModel.Cookie;
                    }

                    // the cookie exchange might have been done against another URI than the one we entered
                    SelectedUrl.Url = _authenticationBrowserViewModel.Url;
                }
            }
        }

        private void AddCurrentUrlToProjectModel()
        {
            if (String.IsNullOrEmpty(CurrentUrl))
            {
                return;
            }

            var newUrl = CurrentUrl.Trim();

            // Ignore empty
            if (newUrl.Length <= 0 || newUrl.Equals("http://", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!newUrl.Contains("://"))
            {
                newUrl = "http://" + newUrl;
            }

            if (!UrlUtil.IsValidUrl(newUrl))
            {
                // For an invalid address a message is shown and the field keeps its text so the
                // user can correct it.
                _windowManager.ShowMetroMessageBox(String.Format("The address '{0}' is not valid.", newUrl), "Error parsing address", MessageBoxButton.OK);
                return;
            }

            // check duplicates
            if (ProjectModel.Urls.FirstOrDefault(model => model.Url.Equals(newUrl, StringComparison.OrdinalIgnoreCase)) != null)
                return;

            ProjectModel.Urls.Add(new ProjectUrlModel(newUrl));
            CurrentUrl = "http://";

            // The restriction comes from the shared helper, unlike Import, which derives it from
            // the label count itself; nothing is added when the helper returns an empty result.
            var restrictionUri = UrlUtil.GetRestrictionFormatFromUrl(newUrl);
            if (!String.IsNullOrEmpty(restrictionUri))
            {
                var domainModel = new ProjectAllowedDomainModel
                {
                    UriExpression = restrictionUri
                };

                if (!ProjectModel.DomainRestrictions.Contains(domainModel, ProjectAllowedDomainModel.ProjectAllowedDomainModelComparer))
                {
                    ProjectModel.DomainRestrictions.Add(domainModel);
                }
            }

            _view._currentUrlField.Focus();
        }

        public override bool CanMoveToNextPage()
        {
            // The checks apply only to new projects. Name and target folder are compared with
            // case-sensitive string equality against every project in the repository; the first
            // conflict shows a message and blocks navigation.
            if (ProjectModel.IsNew)
            {
                if (_mainViewModel.Projects.FirstOrDefault(x => x.Name.Equals(ProjectModel.Name)) != null)
                {
                    _windowManager.ShowMetroMessageBox(String.Format("There is already a project with the name \"{0}\" in your projects repository.", ProjectModel.Name));
                    return false;
                }

                if (_mainViewModel.Projects.FirstOrDefault(x => x.Project.TargetFolder.Equals(ProjectModel.TargetFolder)) != null)
                {
                    _windowManager.ShowMetroMessageBox(String.Format("There is already a project with the target folder \"{0}\" in your projects repository.", ProjectModel.TargetFolder));
                    return false;
                }
            }

            return true;
        }

        protected override void OnDeactivate(bool close)
        {
            // Commits an address that was typed but never added, so leaving the page does not lose
            // it, and then saves all project addresses as recent addresses.
            AddCurrentUrlToProjectModel();
            WebripperConfiguration.Instance.UpdateRecentUrls(ProjectModel.Urls.Select(model => model.Url));

            base.OnDeactivate(close);
        }

        public bool IsOfflineBrowseProject
        {
            get { return ProjectModel.ProjectType == SchemaProjectType.OfflineBrowse; }
        }

        public override string LiteVersionInformation
        {
            get { return "Need to download from more levels and pages? Try the pro version of NCollector Studio!"; }
        }

        public bool IsRipProject
        {
            // Search projects also count as rip projects here.
            get { return ProjectModel.ProjectType == SchemaProjectType.Rip || ProjectModel.IsSearch(); }
        }

        public bool IsLiteVersion
        {
            // The values from here on are fixed: no lite mode, manual levels and pages always on,
            // levels from 0 to 10 and pages from 0 to 100.
            get { return false; }
        }

        public bool IsManualLevelsEnabled
        {
            get { return true; }
        }

        public bool IsManualPagesEnabled
        {
            get { return true; }
        }

        public int MaximumLevels
        {
            get { return 10; }
        }

        public int MinimumLevels
        {
            get { return 0; }
        }

        public int MaximumPages
        {
            get { return 100; }
        }

        public int MinimumPages
        {
            get { return 0; }
        }
    }
}
