/*
 * Enumerates the selectable user agents; each Description attribute holds the full user-agent
 * header string rather than a label, so reading the Description gives the text to send.
 */
using System.ComponentModel;

namespace NCollector.Model
{
    /// <summary>
    /// Enum of UserAgenttypes
    /// </summary>
    public enum UserAgentType
    {
        /// <summary>
        /// This is the only entry whose string is not in the Mozilla-compatible form.
        /// </summary>
        [Description("NCollector Studio 1.0")]
        NCollectorStudio1,
        [Description("Mozilla/4.0 (compatible; MSIE 6.1; Windows XP)")]
        InternetExplorer61,
        [Description("Mozilla/5.0 (Windows NT 6.0; U; sv; rv:1.8.1) Gecko/20061208 Firefox/2.0.0")]
        Firefox2,
        [Description("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Win64; x64; Trident/5.0;)")]
        InternetExplorer9,
        [Description("Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/536.11 (KHTML, like Gecko) Chrome/20.0.1132.57 Safari/536.11")]
        Chrome
    }
}
