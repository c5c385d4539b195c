using System;
using System.Collections.Generic;

namespace Garsalix.Net.NCollector.Core
{
    /// <summary>
    /// Knows the image sniffers by the MIME types they read.
    /// </summary>
    public class PluginFactory
    {
        private static readonly PluginFactory _instance = new PluginFactory();
        private readonly Dictionary<string, IImageSniffer> _sniffers = new Dictionary<string, IImageSniffer>(StringComparer.OrdinalIgnoreCase);

        private PluginFactory()
        {
            Register(new PngSniffer(), "image/png", "image/x-png");
            Register(new GifSniffer(), "image/gif");
            Register(new JpegSniffer(), "image/jpeg", "image/jpg", "image/pjpeg");
            Register(new BmpSniffer(), "image/bmp", "image/x-ms-bmp");
        }

        public static PluginFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True when a sniffer reads the dimensions of that MIME type (parameters are ignored).
        /// </summary>
        public bool PeekSnifferAvailable(string mimeType)
        {
            return GetSniffer(mimeType) != null;
        }

        /// <summary>
        /// The sniffer for that MIME type, or null.
        /// </summary>
        public IImageSniffer GetSniffer(string mimeType)
        {
            var type = MimeHelper.NormalizeMimeType(mimeType);
            IImageSniffer sniffer;
            return type != null && _sniffers.TryGetValue(type, out sniffer) ? sniffer : null;
        }

        private void Register(IImageSniffer sniffer, params string[] mimeTypes)
        {
            foreach (var mimeType in mimeTypes)
            {
                _sniffers[mimeType] = sniffer;
            }
        }
    }
}
