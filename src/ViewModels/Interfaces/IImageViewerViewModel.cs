using Caliburn.Micro;
using NCollector.Model;

namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// interface for image viewer view model
    /// </summary>
    public interface IImageViewerViewModel
    {
        /// <summary>
        /// ImageSource has only a getter, so binding cannot set it; it changes only inside the
        /// implementing class.
        /// </summary>
        string ImageSource { get; }
        int FileIndex { get; set; }
        BindableCollection<ImageFileModel> AllImages { get; set; }
        ImageFileModel CurrentImageModel { get; set; }
    }
}
