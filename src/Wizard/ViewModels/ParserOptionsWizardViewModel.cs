/*
 * Wizard page that edits the project's JavaScript parsing flags and its list of HTML filters.
 * CurrentHtmlFilter is the draft the user types into. AddHtmlFilter trims the draft's XPath,
 * appends it to ProjectModel.HtmlFilters and starts a fresh draft. EditHtmlFilter copies the
 * selected filter into a new draft and removes it from the list. RemoveHtmlFilter deletes every
 * filter flagged IsSelected. AddHtmlFilterWizard opens a helper dialog and turns a CSS class or id
 * into an XPath on the draft, and activation fills in the shared wizard header.
 */
using System.ComponentModel;
using System.Windows;
using Garsalix.Utils;
using NCollector.Extensions;
using NCollector.Wizard.ViewModels.Interfaces;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Properties;
using NCollector.ViewModels.Interfaces;
using NCollector.Wizard.Views;
using NCollectorStudio.ProjectSchema.v01;
using System.Linq;

namespace NCollector.Wizard.ViewModels
{
    public class ParserOptionsWizardViewModel : WizardPageViewModelBase, IParserOptionsWizardViewModel
    {
        private readonly IWizardDialogViewModel _wizardDialogViewModel;
        private readonly IWindowManager _windowManager;
        private readonly IHtmlFilterWizardViewModel _htmlFilterWizardViewModel;
        private HtmlFilterModel _currentHtmlFilter;
        private HtmlFilterModel _selectedHtmlFilter;
        /// <summary>
        /// Assigned in OnViewLoaded; AddHtmlFilter and EditHtmlFilter focus its filter field, so
        /// they rely on the view having loaded.
        /// </summary>
        private ParserOptionsWizardView _view;

        public ParserOptionsWizardViewModel(IWizardDialogViewModel wizardDialogViewModel, IWindowManager windowManager, IHtmlFilterWizardViewModel htmlFilterWizardViewModel)
            : base(wizardDialogViewModel)
        {
            _wizardDialogViewModel = wizardDialogViewModel;
            _windowManager = windowManager;
            _htmlFilterWizardViewModel = htmlFilterWizardViewModel;

            // Each new draft starts out enabled for ProcessParsing.
            CurrentHtmlFilter = new HtmlFilterModel()
            {
                EnabledFor = HtmlFilterTarget.ProcessParsing
            };
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view as ParserOptionsWizardView;
            base.OnViewLoaded(view);
        }

        public HtmlFilterModel CurrentHtmlFilter
        {
            get { return _currentHtmlFilter; }
            set { 
                _currentHtmlFilter = value;
                NotifyOfPropertyChange(()=> CurrentHtmlFilter);
                NotifyOfPropertyChange(() => CanAddHtmlFilter);
                if (_currentHtmlFilter != null)
                {
                    // Listening to the draft means that typing an XPath re-evaluates whether the
                    // Add command is enabled.
                    _currentHtmlFilter.PropertyChanged += (sender, args) => NotifyOfPropertyChange(() => CanAddHtmlFilter);
                }
            }
        }

        public HtmlFilterModel SelectedHtmlFilter
        {
            get { return _selectedHtmlFilter; }
            set
            {
                _selectedHtmlFilter = value;
                NotifyOfPropertyChange(()=> SelectedHtmlFilter);
                NotifyOfPropertyChange(() => CanRemoveHtmlFilter);
                NotifyOfPropertyChange(() => CanEditHtmlFilter);
            }
        }

        public bool CanAddHtmlFilter
        {
            get
            {
                // A null, empty or whitespace-only XPath such as "   " cannot be added.
                return CurrentHtmlFilter != null && !string.IsNullOrWhiteSpace(CurrentHtmlFilter.XPath);
            }
        }

        public void SetJavaScriptDefaults()
        {
            ProjectModel.ParseJavascript = true;
            ProjectModel.ParseEmbeddedJavascript = true;
            ProjectModel.JavascriptTranslatorEnabled = true;
            ProjectModel.IgnoreJavascriptLinks = false;
            ProjectModel.RemoveJavascript = false;
        }

        public void AddHtmlFilter()
        {
            // Re-checked here, so a direct call with an invalid draft does nothing and leaves
            // focus where it was.
            if (!CanAddHtmlFilter)
            {
                return;
            }
            else
            {
                // Trimming happens before the Contains check, so the stored filter never carries
                // leading or trailing spaces.
                CurrentHtmlFilter.XPath = CurrentHtmlFilter.XPath.Trim();
                // If the draft is already in the list, nothing is added and the same draft stays
                // current.
                if (!ProjectModel.HtmlFilters.Contains(CurrentHtmlFilter))
                {
                    ProjectModel.HtmlFilters.Add(CurrentHtmlFilter);
                    // A new draft replaces the added one, so further typing does not change the
                    // filter now in the list.
                    CurrentHtmlFilter = new HtmlFilterModel()
                    {
                        EnabledFor = HtmlFilterTarget.ProcessParsing
                    };
                }
            }
           _view._currentHtmlFilterField.Focus();

        }

        public void EditHtmlFilter()
        {
           // Only these four properties move into the new draft. Because the original is removed
           // from the list, adding the draft again completes the edit.
           CurrentHtmlFilter = new HtmlFilterModel()
           {
               LevelExpression = SelectedHtmlFilter.LevelExpression,
               AllLevels = SelectedHtmlFilter.AllLevels,
               XPath = SelectedHtmlFilter.XPath,
               EnabledFor = SelectedHtmlFilter.EnabledFor
           };

            ProjectModel.HtmlFilters.Remove(SelectedHtmlFilter);
            // Clearing the selection raises change notifications that disable Edit and Remove.
            SelectedHtmlFilter = null;
            _view._currentHtmlFilterField.Focus();
        }

        public bool CanEditHtmlFilter
        {
            get { return SelectedHtmlFilter != null; }
        }

        public bool CanRemoveHtmlFilter
        {
            get { return SelectedHtmlFilter != null; }
        }

        public void RemoveHtmlFilter()
        {
            // Removal goes by each model's IsSelected flag, not by SelectedHtmlFilter. The ToList
            // snapshot keeps the list from being modified while it is being enumerated.
            foreach(var filter in ProjectModel.HtmlFilters.Where(model => model.IsSelected).ToList())
            {
                ProjectModel.HtmlFilters.Remove(filter);
            }
            // After removal the first remaining filter is selected, or null when the list is
            // empty.
            SelectedHtmlFilter = ProjectModel.HtmlFilters.Count > 0 ? ProjectModel.HtmlFilters[0] : null;
        }

        public void AddHtmlFilterWizard()
        {
            // The shell overlay covers the main window while the dialog is open; the finally block
            // hides it even if the dialog throws.
            var mainWindow = IoC.Get<IShellViewModel>();
            try
            {
                mainWindow.ShowOverlay();
                // A null dialog result is treated as acceptance.
                if (_windowManager.ShowDialog(_htmlFilterWizardViewModel) ?? true)
                {
                    // A value with an apostrophe is quoted with double quotes, so the XPath stays
                    // valid.
                    var quote = (_htmlFilterWizardViewModel.Value ?? string.Empty).Contains("'") ? "\"" : "'";
                    switch (_htmlFilterWizardViewModel.FilterType)
                    {
                        case HtmlFilterType.CssClass:
                            // The class is one word of the class attribute, so class="ad wide"
                            // matches "ad" too.
                            CurrentHtmlFilter.XPath = ".//*[contains(concat(' ', normalize-space(@class), ' '), " + quote + " " + _htmlFilterWizardViewModel.Value + " " + quote + ")]";
                            break;
                        case HtmlFilterType.Id:
                            CurrentHtmlFilter.XPath = ".//*[@id=" + quote + _htmlFilterWizardViewModel.Value + quote + "]";
                            break;
                    }
                }
            }
            finally
            {
                mainWindow.HideOverlay();
            }
        }

        protected override void OnActivate()
        {
            // The header is set before base.OnActivate runs.
            _wizardDialogViewModel.Title = "Parser Options";
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_PARSEOPTIONS;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_PARSEOPTIONS_TITLE;

            base.OnActivate();
        }

        public override string LiteVersionInformation
        {
            get { return "Try the pro version of NCollector Studio for filtering on specific nodes of the html document!"; }
        }

        public bool IsHtmlFilterSectionEnabled
        {
            // The filter section is enabled unconditionally.
            get { return true; }
        }

        /// <summary>
        /// Looks up the key and the key plus "_TITLE" in the current resource culture, for example
        /// "X" and "X_TITLE". ResourceManager returns null for a key it cannot find.
        /// </summary>
        public void SetDescriptionResource(string resourceKey)
        {
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }

        public override string DownloadQueryValue
        {
            // This page's identifying string, returned to the base class through the override.
            get { return "parser-options"; }
        }
    }
}
