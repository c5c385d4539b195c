using System;

namespace Garsalix.Utils
{
    public static class UrlUtil
    {
        /// <summary>
        /// True for an absolute http, https or ftp address.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// The domain rule that a start address adds: a host of three labels such as
        /// "www.example.com" and a host of two labels such as "example.com" both give
        /// "*.example.com"; any other host is taken as it is. Null for an invalid address.
        /// </summary>
        public static string GetRestrictionFormatFromUrl(string url)
        {
            if (!IsValidUrl(url))
            {
                return null;
            }
            var host = new Uri(url).Host;
            var labels = host.Split('.');
            if (labels.Length == 3)
            {
                return "*" + host.Substring(host.IndexOf(".", StringComparison.Ordinal));
            }
            if (labels.Length == 2)
            {
                return "*." + host;
            }
            return host;
        }
    }
}
