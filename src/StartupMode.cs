namespace NCollector
{
    /// <summary>
    /// Startupmode enum
    /// </summary>
    public enum StartupMode
    {
        /// <summary>
        /// Members number from 0 in order, so inserting one renumbers those after it.
        /// </summary>
        FileRip,
        Mirror,
        OfflineBrowse,
        Undefined
    }
}
