/*
 * Downloaded file that also holds a loaded image and raises change notification when Image is
 * replaced.
 */
using System.Windows.Media;
using Caliburn.Micro;

namespace NCollector.Model {
	public class ImageFileModel : DownloadedFileModel {
        private ImageSource _image;
        public ImageSource Image {
            get { return _image; }
            set {
                _image = value;
                NotifyOfPropertyChange(() => Image);
            }
        }
	}
}
