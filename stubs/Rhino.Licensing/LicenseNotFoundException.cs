// Stand-in for Rhino.Licensing (the licence library the studio checks its licence with):
// only the members the studio calls, written from its callers.
using System;

namespace Rhino.Licensing
{
    /// <summary>
    /// Thrown when the licence file is missing, its signature does not verify, or it has expired.
    /// </summary>
    [Serializable]
    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException(string message)
            : base(message)
        {
        }
    }
}
