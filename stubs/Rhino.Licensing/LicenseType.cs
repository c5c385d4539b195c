// Stand-in for Rhino.Licensing (the licence library the studio checks its licence with):
// only the members the studio calls, written from its callers.
namespace Rhino.Licensing
{
    /// <summary>
    /// Kind of licence, read from the licence's "type" attribute.
    /// </summary>
    public enum LicenseType
    {
        None,
        Trial,
        Standard,
        Personal,
        Floating,
        Subscription
    }
}
