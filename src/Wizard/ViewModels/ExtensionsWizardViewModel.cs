/*
 * Backs the wizard page where the user builds the project's list of file extensions to download. A
 * scratch ExtensionModel in CurrentExtension takes the user's input. AddExtension normalizes it
 * into the project and swaps in a fresh one, while EditExtension copies a selected entry back into
 * a new scratch model and removes it from the project. When the list changes, the
 * image-restriction panel is shown only if some extension maps to a MIME type with an available
 * sniffer plugin. Leaving the page stores the extension names as recent extensions in the shared
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

using Garsalix.Net.NCollector.Core;
using Garsalix.Net.NCollector.ConfigurationRepository;

using NCollector.Configuration;
using NCollector.Model;
using NCollector.Properties;
using NCollector.Wizard.Views;
using NCollector.Wizard.ViewModels.Interfaces;


namespace NCollector.Wizard.ViewModels
{
    public class ExtensionsWizardViewModel : WizardPageViewModelBase, IExtensionsWizardViewModel
    {
        /// <summary>
        /// Dialog whose title and description this page rewrites on activation and through
        /// SetDescriptionResource.
        /// </summary>
        private readonly IWizardDialogViewModel _wizardDialogViewModel;
        /// <summary>
        /// Scratch model bound to the input fields; it is not part of the project until
        /// AddExtension hands it over.
        /// </summary>
        ExtensionModel _currentExtension;
        /// <summary>
        /// Row picked in the list; its presence gates the remove and edit commands.
        /// </summary>
        ExtensionModel _selectedExtension;

        /// <summary>
        /// Last chosen preset; assigning one copies its bounds into the project.
        /// </summary>
        ImageRestriction _selectedImageRestriction;
        /// <summary>
        /// Holds the loaded view when it is an ExtensionsWizardView, so add and edit can return
        /// keyboard focus to the name field.
        /// </summary>
        ExtensionsWizardView _view;
                
        public ExtensionsWizardViewModel(IWizardDialogViewModel wizardDialogViewModel)
            : base(wizardDialogViewModel)
        {
            if (wizardDialogViewModel == null)
                throw new ArgumentNullException("wizardDialogViewModel");

            _wizardDialogViewModel = wizardDialogViewModel;
            
            // This is a dummy model, that holds the UI infor on the add extension view
            CurrentExtension = new ExtensionModel();
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view as ExtensionsWizardView;

            base.OnViewLoaded(view);
        }

        public IEnumerable<RecentExtension> RecentExtensions
        {
            // Read from the shared configuration on every get. OnActivate raises a change for it,
            // so the list shows names stored by OnDeactivate on an earlier visit.
            get{ return WebripperConfiguration.Instance.RecentExtensions; }
        }

        public ExtensionModel CurrentExtension 
        {
            get { return _currentExtension; }
            set 
            {
                // The replaced model is let go, so it no longer raises CanAddExtension
                // notifications for this page once it is stored in the project.
                if (_currentExtension != null)
                {
                    _currentExtension.PropertyChanged -= CurrentExtensionChanged;
                }
                _currentExtension = value;
                NotifyOfPropertyChange(() => CurrentExtension);
                // CanAddExtension depends on the new model's Name, so it is re-evaluated whenever
                // the model is replaced.
                NotifyOfPropertyChange(() => CanAddExtension);

                if (CurrentExtension != null)
                {
                    CurrentExtension.PropertyChanged += CurrentExtensionChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on the scratch model re-evaluates CanAddExtension, so the add
        /// command follows typing in the name field.
        /// </summary>
        private void CurrentExtensionChanged(object sender, PropertyChangedEventArgs args)
        {
            NotifyOfPropertyChange(() => CanAddExtension);
        }

        public ExtensionModel SelectedExtension
        {
            get { return _selectedExtension; }
            set 
            { 
                _selectedExtension = value; 
                NotifyOfPropertyChange(() => SelectedExtension);
                // Remove and edit both depend only on whether a row is selected.
                NotifyOfPropertyChange(() => CanRemoveExtension);
                NotifyOfPropertyChange(() => CanEditExtension);
            }
        }

        public void SetAllLastLevel()
        {
            // The last level is the project's configured depth; with Levels = 3 every extension
            // gets "3".
            foreach (ExtensionModel e in this.ProjectModel.Extensions)
                e.LevelExpression = this.ProjectModel.Levels.ToString(CultureInfo.InvariantCulture);
        }

        public bool CanSetAllLastLevel
        {
            // A depth of zero or less gives no last level to assign, so the command is disabled.
            get { return this.ProjectModel.Levels > 0;}
        }

        protected override void OnActivate()
        {
            _wizardDialogViewModel.Title = "FileRip Settings";
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_FILERIP;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_FILERIP_TITLE;

            NotifyOfPropertyChange(() => RecentExtensions);

            // The handler is taken off before it is added, so moving back and forth through the
            // wizard keeps a single one.
            this.ProjectModel.Extensions.CollectionChanged -= ExtensionsChanged;
            this.ProjectModel.Extensions.CollectionChanged += ExtensionsChanged;
            // Levels can change on other pages, so the command's enabled state is refreshed on
            // each visit.
            NotifyOfPropertyChange(() => CanSetAllLastLevel);

            base.OnActivate();
        }

        /// <summary>
        /// Changes to the list made outside this page's commands can still change whether a
        /// sniffable image type is present.
        /// </summary>
        private void ExtensionsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            NotifyOfPropertyChange(() => ImageRestrictionVisibility);
        }
        
        public override string DownloadQueryValue
        {
            get { return "extensions"; }
        }

        public void SetDescriptionResource(string resourceKey)
        {
            // The description comes from resourceKey and the title from resourceKey + "_TITLE",
            // both in the current resource culture; key "X" reads "X" and "X_TITLE".
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }

        protected override void OnDeactivate(bool close)
        {
            // Only the names are stored, not their level settings.
            WebripperConfiguration.Instance.UpdateRecentExtensions(ProjectModel.Extensions.Select(model => model.Name));
            base.OnDeactivate(close);
        }

        public void AddExtension()
        {
            // Name is trimmed first so the dot check below sees the first real character; " jpg"
            // becomes ".jpg". A name of spaces alone is not added.
            this.CurrentExtension.Name = this.CurrentExtension.Name.Trim();
            if (this.CurrentExtension.Name.Length == 0)
            {
                return;
            }

            if (this.CurrentExtension.Name[0] != '.')
            {
                this.CurrentExtension.Name = "." + this.CurrentExtension.Name;
            }
            // The scratch model itself is handed to the project, which is why a new one is created
            // below.
            this.ProjectModel.AddExtension(this.CurrentExtension);

            NotifyOfPropertyChange(() => ImageRestrictionVisibility);

            // Assigning a fresh model detaches the handler from the stored one, so the next entry
            // does not edit the one just added.
            this.CurrentExtension = new ExtensionModel();
            _view._currentExtensionField.Focus();
        }

        public bool CanAddExtension 
        {
            get{ return this.CurrentExtension != null && !string.IsNullOrEmpty(this.CurrentExtension.Name); }
        }

        public void RemoveExtension()
        {
            // Removes every row with IsSelected set, not only SelectedExtension. ToList snapshots
            // the matches so the collection is not changed while it is enumerated.
            foreach(ExtensionModel model in this.ProjectModel.Extensions.Where(model => model.IsSelected).ToList())
            {
                this.ProjectModel.RemoveExtension(model);
            }

            // Selection moves to the first remaining entry, or to null when the list is empty,
            // which disables remove and edit.
            this.SelectedExtension = (this.ProjectModel.Extensions.Count > 0) ? this.ProjectModel.Extensions[0] : null;
            NotifyOfPropertyChange(() => this.ImageRestrictionVisibility);
        }

        public bool CanRemoveExtension
        {
            get{  return this.SelectedExtension != null;  }
        }

        public void EditExtension()
        {
            // Only Name, AllLevels and LevelExpression are copied into the new scratch model. The
            // original is then removed, so the entry returns to the project only if the user adds
            // it again.
            this.CurrentExtension = new ExtensionModel()
                {Name = this.SelectedExtension.Name, AllLevels = this.SelectedExtension.AllLevels,
                    LevelExpression = this.SelectedExtension.LevelExpression};

            this.ProjectModel.RemoveExtension(this.SelectedExtension);

            this.SelectedExtension = null;
            _view._currentExtensionField.Focus();
        }

        public bool CanEditExtension
        {
            get { return this.SelectedExtension != null; }
        }

        public Visibility ImageRestrictionVisibility
        {
            // Recomputed on each read by scanning the whole extension list.
            get { return IsSniffableImageExtensionsSelected(ProjectModel) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Returns true at the first extension whose MIME type, as given by MimeHelper, has a
        /// sniffer according to PeekSnifferAvailable. An empty list returns false.
        /// </summary>
        private static bool IsSniffableImageExtensionsSelected(ProjectModel project)
        {
            foreach (string extension in project.Extensions.Select(model => model.Name))
            {
                string mime = MimeHelper.GetInstance().GetMimeTypeFromExtension(extension);
                if (PluginFactory.Instance.PeekSnifferAvailable(mime))
                    return true;
            }

            return false;
        }

        public IEnumerable<ImageRestriction> PredefinedRestrictions
        {
            get { return ImageRestriction.PredefinedRestrictions; }
        }

        public ImageRestriction SelectedImageRestriction
        {
            get { return _selectedImageRestriction; }
            set 
            {
                _selectedImageRestriction = value;
                NotifyOfPropertyChange(() => SelectedImageRestriction);

                // A null selection leaves the project's current bounds as they are.
                if (_selectedImageRestriction != null)
                {
                    // X feeds the width and Y the height, for both the minimum and maximum bounds.
                    ProjectModel.MinimumWidth = _selectedImageRestriction.MinimumDimension.X;
                    ProjectModel.MinimumHeight = _selectedImageRestriction.MinimumDimension.Y;
                    ProjectModel.MaximumWidth = _selectedImageRestriction.MaximumDimension.X;
                    ProjectModel.MaximumHeight = _selectedImageRestriction.MaximumDimension.Y;
                }
            }
        }
    }
}
