/*
 * Shows one image from AllImages at a time and steps through the list by index on a Caliburn.Micro
 * screen. CurrentImageModel and FileIndex are kept in step only by GoNext and GoPrevious, so
 * AllImages, CurrentImageModel and a matching FileIndex must be set before navigating. ImageSource
 * and FileName use the local file once an image is downloaded and the source URI otherwise.
 */
using System;
using System.Windows.Input;
using System.IO;
using NCollector.ViewModels.Interfaces;
using Caliburn.Micro;
using NCollectorStudio.Repository.Core;
using NCollector.Model;
using Garsalix.Utils.Interfaces;
using Garsalix.Utils;
using NCollectorStudio.Repository;
using NCollectorStudio.ProjectSchema;
using System.Windows;

namespace NCollector.ViewModels
{
    public class ImageViewerViewModel : Screen, IImageViewerViewModel
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(ImageViewerViewModel));

        private ImageFileModel _currentImageModel;
        private int _fileIndex;

        public ImageFileModel CurrentImageModel
        {
            get { return _currentImageModel; }
            // ImageSource and FileName are computed from the model, so both get a change notice
            // whenever it is replaced.
            set
            {
                _currentImageModel = value;
                NotifyOfPropertyChange(() => ImageSource);
                NotifyOfPropertyChange(() => FileName);
            }
        }

        public string ImageSource
        {
            get
            {
                if (_currentImageModel == null)
                {
                    return string.Empty;
                }

                if (_currentImageModel.Status == SessionLinkStatus.Downloaded)
                {
                    return _currentImageModel.FullPath;
                }

                return _currentImageModel.SourceUri;
            }
        }

        public int FileIndex
        {
            get { return _fileIndex; }
            // Re-raising CanGoNext and CanGoPrevious lets bound navigation controls update
            // whenever the index moves.
            set
            {
                _fileIndex = value;
                NotifyOfPropertyChange(() => FileIndex);
                NotifyOfPropertyChange(() => CanGoNext);
                NotifyOfPropertyChange(() => CanGoPrevious);
            }
        }

        public BindableCollection<ImageFileModel> AllImages { get; set; }

        public string FileName
        {
            get
            {
                if (_currentImageModel == null)
                {
                    return string.Empty;
                }

                if (_currentImageModel.Status == SessionLinkStatus.Downloaded)
                {
                    return new FileInfo(_currentImageModel.FullPath).Name;
                }

                // A URI whose path ends in "/img/cat.jpg" yields "cat.jpg". A URI with no file
                // segment, or one that fails to parse, falls back to the whole SourceUri string.
                try
                {
                    Uri uri = new Uri(_currentImageModel.SourceUri);
                    string fileName = Path.GetFileName(uri.LocalPath);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        return fileName;
                    }
                }
                catch (Exception)
                {
                    Log.ErrorMessage(string.Format("Unable to resolve name for url \"{0}\", defaulting to the full url.",
                        _currentImageModel.SourceUri));
                }

                return _currentImageModel.SourceUri;
            }
        }

        public void HandleShortcut(KeyEventArgs eventArgs)
        {
            // Each arrow key is gated by its Can guard, so pressing it at either end of the list
            // does nothing instead of indexing out of range.
            if (eventArgs.Key == Key.Left && CanGoPrevious)
            {
                GoPrevious();
                return;
            }
            if (eventArgs.Key == Key.Right && CanGoNext)
            {
                GoNext();
            }
        }

        public void GoNext()
        {
            // The model is read before the index moves. From index 2 this shows AllImages[3], and
            // FileIndex then becomes 3.
            CurrentImageModel = AllImages[FileIndex + 1];
            FileIndex++;
        }

        public bool CanGoNext
        {
            // With 5 images the valid indexes are 0 to 4, so moving on is allowed only while
            // FileIndex is below 4.
            get { return FileIndex < AllImages.Count - 1; }
        }

        public void GoPrevious()
        {
            CurrentImageModel = AllImages[FileIndex - 1];
            FileIndex--;
        }

        public bool CanGoPrevious
        {
            get { return FileIndex > 0; }
        }
    }
}
