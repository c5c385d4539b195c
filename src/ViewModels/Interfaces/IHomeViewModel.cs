namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the home screen view model
    /// </summary>
    public interface IHomeViewModel
    {
    }
}
