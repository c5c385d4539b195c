/*
 * Lists the ways navigation can authenticate; each value carries a Description attribute holding
 * its human-readable label.
 */
using System.ComponentModel;

namespace NCollector.Model
{
    /// <summary>
    /// Enumeraton of navigation authentication types
    /// </summary>
    public enum AuthenticationType
    {
        [Description("No Authentication")]
        NoAuthentication,
        [Description("Http Authentication")]
        HttpAuthentication,
        [Description("Cookie/HTML Authentication")]
        CookieAuthentication
    }
}
