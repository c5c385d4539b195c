/*
 * Sample update status showing a download in progress for a fixed version string.
 */
namespace NCollector.DesignTime
{
    public class UpdateViewModelDesign
    {
        public UpdateViewModelDesign()
        {
            this.UpdateVersion = "2.1.0.0";
            this.UpdateDescription = "Much improved rules engine";

            // Starts in the downloading state with UpdateFailed false; the two flags are
            // independent and nothing here switches between them.
            this.IsDownloading = true;
            this.UpdateFailed = false;
        }

        // Properties
        public string UpdateVersion
        {
            get; set;
        }

        public string UpdateDescription
        {
            get; set;
        }

        public bool IsDownloading
        {
            get; set;
        }

        public bool UpdateFailed
        {
            get; set;
        }
    }
}
