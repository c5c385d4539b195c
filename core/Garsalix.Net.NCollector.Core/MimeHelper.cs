using System;
using System.Collections.Generic;

namespace Garsalix.Net.NCollector.Core
{
    /// <summary>
    /// Maps file extensions (".jpg" form, any case) to MIME types and back.
    /// </summary>
    public class MimeHelper
    {
        /// <summary>
        /// The type given for an extension that is not known.
        /// </summary>
        public const string DefaultMimeType = "application/octet-stream";

        private static readonly MimeHelper _instance = new MimeHelper();
        private readonly Dictionary<string, string> _byExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _byMimeType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private MimeHelper()
        {
            // The first extension listed for a type is the one GetExtensionFromMimeType gives.
            Add("text/html", ".html", ".htm", ".shtml");
            Add("application/xhtml+xml", ".xhtml");
            Add("text/css", ".css");
            Add("application/javascript", ".js");
            Add("application/json", ".json");
            Add("application/rss+xml", ".rss");
            Add("application/atom+xml", ".atom");
            Add("text/xml", ".xml");
            Add("text/plain", ".txt");
            Add("text/csv", ".csv");
            Add("image/jpeg", ".jpg", ".jpeg", ".jpe");
            Add("image/png", ".png");
            Add("image/gif", ".gif");
            Add("image/bmp", ".bmp");
            Add("image/x-icon", ".ico");
            Add("image/svg+xml", ".svg");
            Add("image/webp", ".webp");
            Add("image/tiff", ".tif", ".tiff");
            Add("application/pdf", ".pdf");
            Add("application/msword", ".doc");
            Add("application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".docx");
            Add("application/vnd.ms-excel", ".xls");
            Add("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ".xlsx");
            Add("application/vnd.ms-powerpoint", ".ppt");
            Add("application/vnd.openxmlformats-officedocument.presentationml.presentation", ".pptx");
            Add("application/vnd.oasis.opendocument.text", ".odt");
            Add("application/rtf", ".rtf");
            Add("application/zip", ".zip");
            Add("application/x-rar-compressed", ".rar");
            Add("application/x-7z-compressed", ".7z");
            Add("application/gzip", ".gz");
            Add("application/x-tar", ".tar");
            Add("audio/mpeg", ".mp3");
            Add("audio/wav", ".wav");
            Add("audio/ogg", ".ogg");
            Add("audio/flac", ".flac");
            Add("audio/mp4", ".m4a");
            Add("audio/x-ms-wma", ".wma");
            Add("video/mp4", ".mp4", ".m4v");
            Add("video/x-msvideo", ".avi");
            Add("video/mpeg", ".mpg", ".mpeg");
            Add("video/quicktime", ".mov");
            Add("video/x-ms-wmv", ".wmv");
            Add("video/x-flv", ".flv");
            Add("video/webm", ".webm");
            Add("video/x-matroska", ".mkv");
            Add("application/x-shockwave-flash", ".swf");
            Add("font/woff", ".woff");
            Add("font/woff2", ".woff2");
            Add("font/ttf", ".ttf");
            Add("application/vnd.ms-fontobject", ".eot");
            // Other names servers use for the same types.
            _byMimeType["image/jpg"] = ".jpg";
            _byMimeType["image/pjpeg"] = ".jpg";
            _byMimeType["image/x-png"] = ".png";
            _byMimeType["image/x-ms-bmp"] = ".bmp";
            _byMimeType["image/vnd.microsoft.icon"] = ".ico";
            _byMimeType["text/javascript"] = ".js";
            _byMimeType["application/x-javascript"] = ".js";
            _byMimeType["application/xml"] = ".xml";
            _byMimeType["audio/x-wav"] = ".wav";
        }

        public static MimeHelper GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The MIME type of an extension given with or without its dot; DefaultMimeType when the
        /// extension is not known.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return DefaultMimeType;
            }
            string mimeType;
            return _byExtension.TryGetValue(extension.StartsWith(".") ? extension : "." + extension, out mimeType) ? mimeType : DefaultMimeType;
        }

        /// <summary>
        /// The usual extension (".jpg" form) of a MIME type, which may carry parameters such as
        /// "; charset=utf-8"; null when the type is not known.
        /// </summary>
        public string GetExtensionFromMimeType(string mimeType)
        {
            var type = NormalizeMimeType(mimeType);
            string extension;
            return type != null && _byMimeType.TryGetValue(type, out extension) ? extension : null;
        }

        /// <summary>
        /// The type without its parameters, lower case; null for an empty value.
        /// </summary>
        public static string NormalizeMimeType(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                return null;
            }
            var separator = mimeType.IndexOf(';');
            return (separator >= 0 ? mimeType.Substring(0, separator) : mimeType).Trim().ToLowerInvariant();
        }

        private void Add(string mimeType, params string[] extensions)
        {
            foreach (var extension in extensions)
            {
                _byExtension[extension] = mimeType;
            }
            _byMimeType[mimeType] = extensions[0];
        }
    }
}
