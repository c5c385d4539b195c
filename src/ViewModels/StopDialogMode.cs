namespace NCollector.ViewModels
{
    /// <summary>
    /// Indicates whether to concider this stop ending
    /// </summary>
    public enum StopDialogMode
    {
        /// <summary>
        /// Stop is 0, so a mode that is never assigned reads as Stop rather than End.
        /// </summary>
        Stop,
        End
    }
}
