using System;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.ViewModels.Interfaces;

namespace NCollector.ViewModels
{
    /// <summary>
    /// The home screen: one tile per kind of project the shell can create, and one for import. A
    /// tile that takes input also takes an address or a file dropped on it.
    /// </summary>
    public class HomeViewModel : Screen, IHomeViewModel
    {
        private readonly BindableCollection<TileModel> _tiles = new BindableCollection<TileModel>();

        public HomeViewModel()
        {
            DisplayName = "Home";
            AddTile("Images", "Download the images of a site", (shell, input) => shell.DisplayImageOptimizedWizard(input));
            AddTile("Videos", "Download the videos of a site", (shell, input) => shell.DisplayVideoOptimizedWizard(input));
            AddTile("Documents", "Download the documents of a site", (shell, input) => shell.DisplayDocumentOptimizedWizard(input));
            AddTile("Music", "Download the music of a site", (shell, input) => shell.DisplayMusicOptimizedWizard(input));
            AddTile("Google Images", "Download the images a Google search finds", (shell, input) => shell.DisplayGoogleSearchWizard(), false);
            AddTile("Bing Images", "Download the images a Bing search finds", (shell, input) => shell.DisplayBingSearchWizard(), false);
            AddTile("Single Page", "Save one page to read offline", (shell, input) => shell.DisplaySinglePageOptimizedOfflineWizard(input));
            AddTile("News Site", "Save the first two levels of a news site to read offline", (shell, input) => shell.DisplayNewsSiteOptimizedOfflineWizard(input));
            AddTile("Complete Site", "Save a whole site to read offline", (shell, input) => shell.DisplayCompleteOptimizedOfflineWizard(input));
            AddTile("File Rip", "A new project that downloads files of the kinds you choose", (shell, input) => shell.DisplayNewFileRipWizard(input));
            AddTile("Mirror", "A new project that mirrors a site", (shell, input) => shell.DisplayNewMirrorWizard(input));
            AddTile("Offline Browse", "A new project that saves a site to read offline", (shell, input) => shell.DisplayNewOfflineBrowseWizard(input));
            AddTile("Search", "A new project that downloads what a search finds", (shell, input) => shell.DisplayNewSearchWizard(), false);
            AddTile("Import", "Import a project file (drop it here or choose it)", (shell, input) => shell.ImportProject(input));
        }

        /// <summary>
        /// The tiles, in the order the home screen shows them.
        /// </summary>
        public BindableCollection<TileModel> Tiles
        {
            get { return _tiles; }
        }

        /// <summary>
        /// The shell is looked up when a tile starts, because it is created after this screen.
        /// </summary>
        private void AddTile(string title, string toolTip, Action<IShellViewModel, string> execute, bool allowDrop = true)
        {
            _tiles.Add(new TileModel
            {
                Title = title,
                ToolTip = toolTip,
                AllowDrop = allowDrop,
                Execute = input => execute(IoC.Get<IShellViewModel>(), input)
            });
        }
    }
}
