namespace NCollector.Model
{
    /// <summary>
    /// Enumeration for link status search criteria
    /// </summary>
    public enum FilterStatusEnum
    {
        /// <summary>
        /// All is 0, the enum's default value, so an unset filter covers every status.
        /// </summary>
        All,
        Scanned,
        Aborted,
        Success,
        Preview,
        Failed
    }
}
