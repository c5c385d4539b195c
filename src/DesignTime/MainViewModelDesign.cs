/*
 * Builds a sample main model with a two-entry project list and a home sample as its active item.
 * SelectedProject is left null, so nothing starts out selected.
 */
using System.Windows;

using NCollector.Model;
using Caliburn.Micro;
using NCollector.ViewModels.Interfaces;

namespace NCollector.DesignTime
{
    public class MainViewModelDesign
    {
        public MainViewModelDesign()
        {
            this.Projects = new BindableCollection<PersistedProjectModel>();
            this.Projects.Add(new PersistedProjectModel { Name = "Bing Charlize Theron" });
            this.Projects.Add(new PersistedProjectModel { Name = "Bing Jessica Alba" });

            this.ActiveItem = new HomeViewModelDesign();
        }
        

        public BindableCollection<PersistedProjectModel> Projects
        {
            get; set;
        }

        public PersistedProjectModel SelectedProject
        {
            get; set;
        }

        /// <summary>
        /// Typed as object, so any sample or view model can be placed here; the constructor puts a
        /// HomeViewModelDesign in it.
        /// </summary>
        public object ActiveItem
        {
            get; set;
        }
    }
}
