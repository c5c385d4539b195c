/*
 * Loads saved projects from .wrp files in a folder, restores each project's last run statistics
 * from its target folder, and exposes the project's session links as bindable lists of downloaded
 * files and image thumbnails. LoadFromWrp creates one instance per project file that loads or
 * converts, setting Project and Name; Initialize and the loaders then read Project.TargetFolder,
 * so Project must be set first. ApplyFilter rebuilds DownloadedFiles from the link repository
 * using CurrentStatusFilter and SearchQuery; changing the filter, Search and the first LoadFiles
 * call all go through it. LoadThumbNails fills ImageFiles and decodes thumbnails, and Reset
 * empties both lists so the next load call queries again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Garsalix.Net.NCollector.Core;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Import;
using Garsalix.Utils.Interfaces;
using Caliburn.Micro;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;


namespace NCollector.Model
{
    public class PersistedProjectModel : PropertyChangedBase
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(PersistedProjectModel));
        /// <summary>
        /// The collection instance never changes, so bindings keep working; ApplyFilter clears and
        /// refills its contents instead.
        /// </summary>
        private readonly BindableCollection<DownloadedFileModel> _downloadedFiles = new BindableCollection<DownloadedFileModel>();
        public BindableCollection<DownloadedFileModel> DownloadedFiles { get { return _downloadedFiles; } }

        /// <summary>
        /// Filled by LoadImagesFromRepository and capped at MAX_IMAGES entries.
        /// </summary>
        private readonly BindableCollection<ImageFileModel> _imageFiles = new BindableCollection<ImageFileModel>();
        public BindableCollection<ImageFileModel> ImageFiles { get { return _imageFiles; } }

        private ProjectSchema _project;
        public ProjectSchema Project
        {
            get { return _project; }
            set
            {
                _project = value;
                NotifyOfPropertyChange(() => Project);
            }
        }

        /// <summary>
        /// Maps the project to a short key. Search projects are split by an exact, case-sensitive
        /// provider name match: a search project whose ProviderName is "Bing Images" gives "bing",
        /// and one with any other provider gives "search". Other projects map by schema type, with
        /// "default" for any unlisted type. Project must be set before this is read.
        /// </summary>
        public string ProjectType
        {
            get
            {

                if (_project.IsSearch())
                {
                    if (_project.ProviderName == "Bing Images")
                        return "bing";
                    else if (_project.ProviderName == "Google Images")
                        return "google";
                    else
                        return "search";
                }
                else if (_project.ProjectType == SchemaProjectType.OFFLINE)
                    return "offline";
                else if (_project.ProjectType == SchemaProjectType.MIRROR)
                    return "mirror";
                else if (_project.ProjectType == SchemaProjectType.DOWNLOADER)
                    return "downloader";
                else
                    return "default";
            }
        }

        private string _searchQuery;
        public string SearchQuery
        {
            get { return _searchQuery; }
            // Only stores the text and raises notification; the list is not re-queried until
            // Search runs or the filter changes.
            set
            {
                _searchQuery = value;
                NotifyOfPropertyChange("SearchQuery");
            }
        }

        public void Search()
        {
            ApplyFilter();
        }

        /// <summary>
        /// Must run after Project is set, because it reads Project.TargetFolder. Preview-mode
        /// projects start on the Preview filter; the field is written directly, so no notification
        /// is raised and no query runs. If no saved state is found, the counters stay 0 and the
        /// text properties stay null.
        /// </summary>
        public void Initialize()
        {
            if (_project != null && _project.PreviewMode)
            {
                _currentStatusFilter = FilterStatusEnum.Preview;
            }
            var projectState = new ProjectStateRepository(this.Project.TargetFolder).Load();
            if (projectState != null)
            {
                LinksProcessed = projectState.LinksProcessed;
                DocumentsScanned = projectState.DocumentsScanned;
                FilesDownloaded = projectState.FilesDownloaded;
                // Any saved status other than Idle means the previous run stopped before
                // finishing.
                if (projectState.Status != ProjectStatus.Idle)
                {
                    ProjectError =
                        "This project did not complete the previous run. Click the play button to resume the project.";
                }

                // Bytes become megabytes shown with at most two decimals, e.g. 5,767,168 /
                // 1,048,576 = 5.5 gives "5.5MB", and exactly 1,048,576 gives "1MB".
                var totalDownloadedMb = projectState.TotalBytesDownloaded / (1024f * 1024f);
                TotalDownloaded = string.Format("{0:0.##}", totalDownloadedMb) + "MB";

                var downloadedMb = projectState.BytesDownloaded / (1024f * 1024f);
                Downloaded = string.Format("{0:0.##}", downloadedMb) + "MB";

                // Only the Hours, Minutes and Seconds components are shown, so whole days are
                // dropped: 26 hours displays as "2 hours, ...".
                var elapsed = TimeSpan.FromTicks(projectState.ElapsedTicks);
                ElapsedTime = string.Format("{0} hours, {1} minutes and {2} seconds", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);

            }
        }

        /// <summary>
        /// A plain property with no change notification; Initialize sets it when the previous run
        /// did not finish.
        /// </summary>
        public string ProjectError { get; set; }

        private bool _isLoadingFiles = false;
        /// <summary>
        /// Queries only once. It returns early while a load is running or when the list already has
        /// entries, so after Reset clears the list, or after a query that returned nothing, the
        /// next call queries again.
        /// </summary>
        public void LoadFiles()
        {
            if (_isLoadingFiles || DownloadedFiles.Count > 0)
            {
                return;
            }
            _isLoadingFiles = true;

            ApplyFilter();

            _isLoadingFiles = false;
        }


        /// <summary>
        /// In preview mode it takes Preview links without checking the disk and leaves FullPath
        /// unset, so AddThumbNail loads them from their source URI. Otherwise it takes Success
        /// links whose file still exists under TargetFolder and whose extension is in the
        /// configured image or photo extension lists, compared case-insensitively. Both branches
        /// stop at MAX_IMAGES; returning inside the using block still disposes the repository.
        /// </summary>
        private void LoadImagesFromRepository()
        {
            ImageFiles.Clear();

            if (Project.PreviewMode)
            {
                using (var documentRepository = new SessionLinkRepository(Project.TargetFolder))
                {
                    var documents = documentRepository.LoadWithStatus(SessionLinkStatus.Preview);

                    foreach (var doc in documents)
                    {
                        var fileModel = new ImageFileModel();
                        PopulateDownloadedFileModel(fileModel, doc);
                        _imageFiles.Add(fileModel);

                        if (_imageFiles.Count >= MAX_IMAGES)
                            return;
                    }
                }
            }
            else
            {
                using (var documentRepository = new SessionLinkRepository(Project.TargetFolder))
                {
                    var documents = documentRepository.LoadWithStatus(SessionLinkStatus.Success);

                    foreach (var doc in documents)
                    {
                        // A successful link with no relative path cannot be located on disk, so it
                        // is logged and skipped.
                        if (string.IsNullOrEmpty(doc.LocalRelativePath))
                        {
                            Log.ErrorMessage(string.Format("A successful document for url \"{0}\" was found without a local relative path.", doc.RequestUri));
                            continue;
                        }
                        var fullPathToDocument = Path.Combine(Project.TargetFolder, doc.LocalRelativePath);
                        // Files deleted from disk since the run are skipped without logging.
                        if (!File.Exists(fullPathToDocument))
                            continue;

                        if (WebripperConfiguration.Instance.ImageExtensions.Contains(doc.Extension, StringComparer.OrdinalIgnoreCase) ||
                            WebripperConfiguration.Instance.PhotoExtensions.Contains(doc.Extension, StringComparer.OrdinalIgnoreCase))
                        {
                            var fileModel = new ImageFileModel { FullPath = fullPathToDocument };
                            PopulateDownloadedFileModel(fileModel, doc);
                            _imageFiles.Add(fileModel);

                            if (_imageFiles.Count >= MAX_IMAGES)
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to Success. The setter re-queries immediately, while Initialize and Reset write
        /// this field directly to avoid a query.
        /// </summary>
        private FilterStatusEnum _currentStatusFilter = FilterStatusEnum.Success;
        public FilterStatusEnum CurrentStatusFilter
        {
            get { return _currentStatusFilter; }
            set
            {
                _currentStatusFilter = value;
                NotifyOfPropertyChange(() => this.CurrentStatusFilter);
                ApplyFilter();
            }
        }

        /// <summary>
        /// Clears the list, opens the repository read-only, and picks the status that matches the
        /// current filter; any filter value not listed in the switch loads links of every status.
        /// SearchQuery is passed as the search phrase. The repository is disposed before the models
        /// are built, so only the returned list is used afterwards.
        /// </summary>
        private void ApplyFilter()
        {
            DownloadedFiles.Clear();
            IList<SessionLink> documents;
            using (var documentRepository = new SessionLinkRepository(Project.TargetFolder, ProjectRepositoryMode.ReadOnly))
            {
                switch (CurrentStatusFilter)
                {
                    case FilterStatusEnum.Scanned:
                        documents = documentRepository.LoadWithStatus(SessionLinkStatus.Scanned, searchPhrase: SearchQuery);
                        break;

                    case FilterStatusEnum.Aborted:
                        documents = documentRepository.LoadWithStatus(SessionLinkStatus.Aborted, searchPhrase: SearchQuery);
                        break;

                    case FilterStatusEnum.Success:
                        documents = documentRepository.LoadWithStatus(SessionLinkStatus.Success, searchPhrase: SearchQuery);
                        break;

                    case FilterStatusEnum.Preview:
                        documents = documentRepository.LoadWithStatus(SessionLinkStatus.Preview, searchPhrase: SearchQuery);
                        break;

                    case FilterStatusEnum.Failed:
                        documents = documentRepository.LoadWithStatus(SessionLinkStatus.Failed, searchPhrase: SearchQuery);
                        break;

                    default:
                        documents = documentRepository.LoadAll(searchPhrase: SearchQuery);
                        break;
                }
            }

            foreach (var doc in documents)
            {
                var fileModel = new DownloadedFileModel();
                // Only Success links get a FullPath: TargetFolder combined with the relative path,
                // or else the stored full path. If both are empty, the link is logged and left
                // out. Links with any other status are added with FullPath unset.
                if (doc.Status == SessionLinkStatus.Success)
                {
                    if (string.IsNullOrEmpty(doc.LocalRelativePath))
                    {
                        if (!string.IsNullOrEmpty(doc.LocalFullPath))
                        {
                            fileModel.FullPath = doc.LocalFullPath;
                        }
                        else
                        {
                            Log.ErrorMessage(string.Format("A successful document for url \"{0}\" was found without a local relative path.", doc.RequestUri));
                            continue;
                        }
                    }
                    else
                    {
                        fileModel.FullPath = Path.Combine(Project.TargetFolder, doc.LocalRelativePath);
                    }
                }

                PopulateDownloadedFileModel(fileModel, doc);

                DownloadedFiles.Add(fileModel);
            }


        }

        /// <summary>
        /// Plain properties with no change notifications; Initialize fills them from the saved
        /// project state.
        /// </summary>
        public int LinksProcessed { get; set; }
        public int DocumentsScanned { get; set; }
        public int FilesDownloaded { get; set; }
        public string Downloaded { get; set; }
        public string TotalDownloaded { get; set; }
        public string ElapsedTime { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }


        /// <summary>
        /// Upper bound on ImageFiles entries, applied in both branches of LoadImagesFromRepository.
        /// </summary>
        private const int MAX_IMAGES = 1000;

        /// <summary>
        /// Copies the fields common to both list kinds; callers set FullPath, and AddThumbNail sets
        /// Image later. It accepts ImageFileModel instances as well, since both loaders pass them
        /// in.
        /// </summary>
        private void PopulateDownloadedFileModel(DownloadedFileModel fileModel, SessionLink documentEntity)
        {
            fileModel.Length = documentEntity.Length;
            fileModel.Level = documentEntity.Level;
            fileModel.Extension = documentEntity.Extension;
            fileModel.SourceUri = documentEntity.RequestUri;
            fileModel.Referrer = documentEntity.Referrer;
            fileModel.Status = documentEntity.Status;
            fileModel.StatusText = documentEntity.StatusText;
        }

        /// <summary>
        /// Holds the thumbnail subscription so that Reset can dispose it.
        /// </summary>
        private IDisposable _loadingThumbnailsObserver;
        private bool _isLoadingImages;

        /// <summary>
        /// Runs once until Reset clears ImageFiles; an early return also happens while a load is
        /// running. Scheduler.CurrentThread runs the scheduled loop on the calling thread during
        /// Subscribe, so every image is emitted before Subscribe returns. Each one is passed to
        /// AddThumbNail through Dispatcher.Invoke on the calling thread's dispatcher at Background
        /// priority, and Invoke waits until AddThumbNail has run. The completion handler does
        /// nothing.
        /// </summary>
        public void LoadThumbNails()
        {
            if (_isLoadingImages || ImageFiles.Count > 0)
            {
                return;
            }

            _isLoadingImages = true;

            LoadImagesFromRepository();

            var loadImages = Observable.Create<ImageFileModel>(observer =>
            {
                Scheduler.CurrentThread.Schedule(() =>
                {
                    for (var i = 0; i < _imageFiles.Count; i++)
                    {
                        observer.OnNext(_imageFiles[i]);
                    }
                    observer.OnCompleted();
                });
                return new CompositeDisposable();
            });
            _loadingThumbnailsObserver = loadImages.Subscribe(currentImage =>
            {
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action<ImageFileModel>(this.AddThumbNail),
                   currentImage);
            }, () =>
            {

            });
            // By this point the loop has already emitted every image and completed, so disposing
            // here only releases the subscription.
            _loadingThumbnailsObserver.Dispose();
            _loadingThumbnailsObserver = null;

            _isLoadingImages = false;
        }


        /// <summary>
        /// Decodes a thumbnail 150 pixels wide. With OnLoad caching the image is read in full when
        /// EndInit runs, so a local file is not kept open. Preview links are built from SourceUri
        /// on the UI thread, because the bitmap is not frozen and stays bound to the thread that
        /// created it. Success links are decoded from disk on the current thread and frozen so they
        /// can be handed to the UI thread. Links with other statuses, missing or empty files, and
        /// empty paths are ignored. Failures are logged and leave Image unset.
        /// </summary>
        private void AddThumbNail(ImageFileModel imageModel)
        {
            if (imageModel.Status == SessionLinkStatus.Preview)
            {
                Execute.OnUIThread(() =>
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.DecodePixelWidth = 150;
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(imageModel.SourceUri);
                        bitmap.EndInit();
                        imageModel.Image = bitmap;
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorMessage(string.Format("Unable to generate thumbnail for uri \"{0}\".", imageModel.SourceUri), ex);
                    }
                });
            }
            else if (imageModel.Status == SessionLinkStatus.Success)
            {
                var path = imageModel.FullPath;
                if (string.IsNullOrEmpty(path))
                    return;

                var file = new FileInfo(path);
                if (file.Exists && file.Length > 0)
                {
                    try
                    {

                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.DecodePixelWidth = 150;
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(file.FullName);
                        bitmap.EndInit();
                        bitmap.Freeze();
                        Execute.OnUIThread(() => { imageModel.Image = bitmap; });
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorMessage(string.Format("Unable to generate thumbnail for path \"{0}\".", path), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list if the folder does not exist. Files are read one after another in
        /// the order GetFiles returns them.
        /// </summary>
        public static async Task<List<PersistedProjectModel>> LoadFromWrp(string projectsDirectory)
        {
            var directoryInfo = new DirectoryInfo(projectsDirectory);
            var retval = new List<PersistedProjectModel>();
            if (!directoryInfo.Exists)
            {
                return retval;
            }

            foreach (var fileInfo in directoryInfo.GetFiles("*.wrp"))
            {
                // GetFiles with a three-letter extension pattern can also match longer extensions
                // that begin with ".wrp", so this exact, case-sensitive check keeps only ".wrp"
                // itself.
                if (".wrp".Equals(fileInfo.Extension))
                {
                    var model = new PersistedProjectModel();
                    var wrpFullPath = fileInfo.FullName;
                    try
                    {
                        // The current schema is tried first; a null result falls back to
                        // VersionTwoSchemaImporter.Convert. A file that neither can read is
                        // skipped silently, and any exception is logged and the file skipped.
                        var project = await ProjectSchema.LoadAsync(wrpFullPath);
                        if (project == null)
                        {
                            project = VersionTwoSchemaImporter.Convert(wrpFullPath, true);
                        }
                        if (project == null)
                        {
                            continue;
                        }
                        model.Project = project;
                        model.Name = project.Name;
                    }
                    catch (Exception ex)
                    {
                        model = null;
                        Log.ErrorMessage(string.Format("An error occurred while reading project from path \"{0}\".", wrpFullPath), ex);
                    }
                    if (model != null)
                    {
                        retval.Add(model);
                    }

                }

            }
            return retval;
        }

        /// <summary>
        /// Disposes any subscription still held, then empties both lists so the next LoadFiles or
        /// LoadThumbNails call queries again. The filter field goes back to Success without
        /// notification or a new query, even for preview projects that Initialize had set to
        /// Preview. SearchQuery is not cleared.
        /// </summary>
        public void Reset()
        {
            if (_loadingThumbnailsObserver != null)
            {
                _loadingThumbnailsObserver.Dispose();
                _loadingThumbnailsObserver = null;
            }

            ImageFiles.Clear();
            DownloadedFiles.Clear();
            _currentStatusFilter = FilterStatusEnum.Success;
        }
    }
}
