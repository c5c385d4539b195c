/*
 * Backs the wizard page that edits the project's keyword filters. CurrentKeyword holds the entry
 * being typed. AddKeyword trims it and appends it to ProjectModel.Keywords unless Contains finds
 * it already there. EditKeyword copies the selected filter into a new scratch model and removes
 * the original. The Can properties are re-raised on selection and input changes, so the matching
 * commands enable and disable as the user works.
 */
using System;
using System.Linq;
using NCollector.Model;
using NCollector.Properties;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollector.Wizard.Views;

namespace NCollector.Wizard.ViewModels
{
    public class KeywordsWizardViewModel : WizardPageViewModelBase, IKeywordsWizardViewModel
    {
        /// <summary>
        /// Set in OnViewLoaded; used to return focus to the keyword field after add and edit.
        /// </summary>
        private KeywordsWizardView _view;
        private readonly IWizardDialogViewModel _wizardDialogViewModel;
        /// <summary>
        /// Scratch filter bound to the input fields; it joins the project only through AddKeyword.
        /// </summary>
        KeywordFilterModel _currentKeyword;
        KeywordFilterModel _selectedKeyword;

        public KeywordsWizardViewModel(IWizardDialogViewModel wizardDialogViewModel)
            : base(wizardDialogViewModel)
        {
            if (wizardDialogViewModel == null)
                throw new ArgumentNullException("wizardDialogViewModel");

            _wizardDialogViewModel = wizardDialogViewModel;

            this.CurrentKeyword = new KeywordFilterModel();
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view as KeywordsWizardView;

            base.OnViewLoaded(view);
        }

        public KeywordFilterModel CurrentKeyword
        {
            get{ return _currentKeyword;}
            set
            { 
                _currentKeyword = value;
                NotifyOfPropertyChange(() => this.CurrentKeyword);
                NotifyOfPropertyChange(() => this.CanAddKeyword);

                if (_currentKeyword != null)
                {
                    // Every model assigned here gets a handler, so CanAddKeyword follows its text
                    // and validation changes.
                    _currentKeyword.PropertyChanged += (sender, args) =>
                    {
                        NotifyOfPropertyChange(() => this.CanAddKeyword);
                    };
                }
            }
        }

        public override string DownloadQueryValue
        {
            get { return "keywords"; }
        }

        public bool IsLiteVersion
        {
            get { return false; }
        }

        public KeywordFilterModel SelectedKeyword
        {
            get{ return _selectedKeyword;}
            set
            {
                _selectedKeyword = value;
                NotifyOfPropertyChange(() => this.SelectedKeyword);
                NotifyOfPropertyChange(() => this.CanRemoveKeyword);
                // Remove and edit both depend only on whether a row is selected.
                NotifyOfPropertyChange(() => this.CanEditKeyword);
            }
        }

        protected override void OnActivate()
        {
            _wizardDialogViewModel.Title = "Keyword Filters";
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_KEYWORD_SIMPLE;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_KEYWORD_SIMPLE_TITLE;

            base.OnActivate();
        }

        public void SetDescriptionResource(string resourceKey)
        {
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }

        public void EditKeyword()
        {
            // All six filter fields are copied before the original is removed, so the entry
            // returns only if the user adds it again.
            this.CurrentKeyword = new KeywordFilterModel()
            {
                AllLevels = this.SelectedKeyword.AllLevels,
                Keyword = this.SelectedKeyword.Keyword,
                LevelExpression = this.SelectedKeyword.LevelExpression,
                Type = this.SelectedKeyword.Type,
                UrlFilterType = this.SelectedKeyword.UrlFilterType,
                UrlFragmentType = this.SelectedKeyword.UrlFragmentType
            };
            this.ProjectModel.Keywords.Remove(this.SelectedKeyword);

            this.SelectedKeyword = null;
            _view._currentKeywordField.Focus();
        }

        public bool CanEditKeyword
        {
            get { return this.SelectedKeyword != null; }
        }

        public bool CanAddKeyword
        {
            // Requires text other than whitespace and an empty Error string, so a keyword that
            // fails the model's validation cannot be added.
            get { return this.CurrentKeyword != null && !string.IsNullOrWhiteSpace(this.CurrentKeyword.Keyword) &&
                string.IsNullOrEmpty(this.CurrentKeyword.Error); }
        }

        public void AddKeyword()
        {
            this.CurrentKeyword.Keyword = this.CurrentKeyword.Keyword.Trim();
            // When Contains finds a match, nothing is added and the scratch model stays in the
            // fields for the user to change.
            if (!this.ProjectModel.Keywords.Contains(this.CurrentKeyword))
            {
                this.ProjectModel.Keywords.Add(this.CurrentKeyword);
                this.CurrentKeyword = new KeywordFilterModel();

            }
            _view._currentKeywordField.Focus();
        }

        public bool CanRemoveKeyword
        {
            get { return this.SelectedKeyword != null; }
        }

        public void RemoveKeyword()
        {
            // Removes every row with IsSelected set. ToList snapshots the matches so the
            // collection is not changed while it is enumerated.
            foreach (KeywordFilterModel model in this.ProjectModel.Keywords.Where(model => model.IsSelected).ToList())
            {
                this.ProjectModel.Keywords.Remove(model);
            }

            // Selection moves to the first remaining filter, or to null when none remain, which
            // disables remove and edit.
            this.SelectedKeyword = (this.ProjectModel.Keywords.Count > 0) ? this.ProjectModel.Keywords[0] : null;
        }
    }
}
