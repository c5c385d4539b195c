using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// What one request brought back: the content, or the reason there is none.
    /// </summary>
    internal class FetchResult
    {
        public Uri ResponseUri { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// The failure ("404 Not Found", a network error), or null.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// True when the content was left unread because it is larger than the maximum asked for.
        /// </summary>
        public bool TooLarge { get; set; }
    }

    /// <summary>
    /// Fetches addresses with the project's user agent, sending a start address's cookie string
    /// and basic credentials on every request to that address's host (the first of each kind
    /// given for a host).
    /// </summary>
    internal class HttpFetcher
    {
        private const int TimeoutMilliseconds = 30000;
        private readonly string _userAgent;
        private readonly Dictionary<string, string> _cookies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _authorizations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpFetcher(ProjectSchema project)
        {
            _userAgent = project.UserAgent;
            foreach (var url in project.Urls)
            {
                Uri uri;
                if (!Uri.TryCreate((url.Url ?? string.Empty).Trim(), UriKind.Absolute, out uri))
                {
                    continue;
                }
                if (url.CookieAuthentication != null && !string.IsNullOrEmpty(url.CookieAuthentication.CookieString) && !_cookies.ContainsKey(uri.Host))
                {
                    _cookies[uri.Host] = url.CookieAuthentication.CookieString;
                }
                if (url.HttpAuthentication != null && !_authorizations.ContainsKey(uri.Host))
                {
                    var credentials = url.HttpAuthentication.UserName + ":" + url.HttpAuthentication.Password;
                    _authorizations[uri.Host] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
                }
            }
        }

        /// <summary>
        /// Fetches the address; with a maximum, content larger than that is not read.
        /// </summary>
        public FetchResult Fetch(Uri uri, string referrer, long? maximumBytes)
        {
            var result = new FetchResult { ResponseUri = uri };
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Accept = "*/*";
                if (!string.IsNullOrEmpty(_userAgent))
                {
                    request.UserAgent = _userAgent;
                }
                if (!string.IsNullOrEmpty(referrer))
                {
                    request.Referer = referrer;
                }
                string value;
                if (_cookies.TryGetValue(uri.Host, out value))
                {
                    request.Headers[HttpRequestHeader.Cookie] = value;
                }
                if (_authorizations.TryGetValue(uri.Host, out value))
                {
                    request.Headers[HttpRequestHeader.Authorization] = value;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    result.ResponseUri = response.ResponseUri;
                    result.ContentType = response.ContentType;
                    if (maximumBytes != null && response.ContentLength > maximumBytes)
                    {
                        result.TooLarge = true;
                        return result;
                    }
                    result.Data = Read(response.GetResponseStream(), maximumBytes);
                    result.TooLarge = result.Data == null;
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                result.Error = response != null ? string.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription) : ex.Message;
                if (response != null)
                {
                    response.Close();
                }
            }
            catch (IOException ex)
            {
                result.Error = ex.Message;
            }
            catch (NotSupportedException ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// The whole stream, or null as soon as it grows past the maximum.
        /// </summary>
        private static byte[] Read(Stream stream, long? maximumBytes)
        {
            using (var memory = new MemoryStream())
            {
                var buffer = new byte[81920];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memory.Write(buffer, 0, read);
                    if (maximumBytes != null && memory.Length > maximumBytes)
                    {
                        return null;
                    }
                }
                return memory.ToArray();
            }
        }
    }
}
