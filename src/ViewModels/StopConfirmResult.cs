namespace NCollector.ViewModels
{
    /// <summary>
    /// Enum for result from stop dialog
    /// </summary>
    public enum StopConfirmResult
    {
        /// <summary>
        /// Cancel is 0, the enum's default value, so an unset result reads as Cancel.
        /// </summary>
        Cancel,
        Stop,
        Reconfigure
    }
}
