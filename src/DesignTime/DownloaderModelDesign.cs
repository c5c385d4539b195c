/*
 * Holds several plain sample classes whose constructors fill auto-properties with fixed values, so
 * each object is complete as soon as it is created and nothing is loaded or computed.
 * RunningProjectViewModelDesign is the only one that composes others: it nests a SpiderModelDesign
 * and a two-item collection of empty DownloaderModelDesign objects.
 */
using Garsalix.Net.NCollector.Core.Spider;

namespace NCollector.DesignTime
{
    public class DownloaderModelDesign
    {
        public DownloaderModelDesign()
        {
            
        }
    }

    /// <summary>
    /// Starts with HasValidTrial set to true; ContinueTrialText is a constant and does not change
    /// with HasValidTrial or with any day count.
    /// </summary>
    public class LicensePromptViewModelDesign
    {
        public LicensePromptViewModelDesign()
        {
            this.Reason = "NCollector Studio requires a valid license";
            this.ValidationResult = "Invalid license file";
            this.HasValidTrial = true;
        }

        // Properties

        public string ContinueTrialText
        {
            get
            {
                return "Your trial license is valid for 3 more days. Click to continue your trial period.";
            }
        }

        public bool HasValidTrial
        {
            get; set;
        }

        public string Reason
        {
            get; set;
        }

        public string ValidationResult
        {
            get; set;
        }
    }

    public class MetroMessageBoxViewModelDesign
    {
        public MetroMessageBoxViewModelDesign()
        {
            this.Message = "Ask something then....";
            this.Title = "Question";
            // Only OK and Cancel are switched on; IsYesButtonVisible and IsNoButtonVisible keep
            // their default of false.
            this.IsOkButtonVisible = true;
            this.IsCancelButtonVisible = true;
        }

        // Properties
        public string Message
        {
            get; set;
        }

        public string Title
        {
            get; set;
        }

        public bool IsNoButtonVisible
        {
            get; set;
        }

        public bool IsYesButtonVisible
        {
            get; set;
        }

        public bool IsCancelButtonVisible
        {
            get; set;
        }

        public bool IsOkButtonVisible
        {
            get; set;
        }
    }

    /// <summary>
    /// Has no members; SpiderModelDesign.RulesEngine holds an instance of it.
    /// </summary>
    public class RulesEngineDesign
    {
    }

    public class RunningProjectViewModelDesign
    {
        public RunningProjectViewModelDesign()
        {
            CurrentSpider = new SpiderModelDesign();

            // Caliburn.Micro's BindableCollection raises collection-change notifications; the two
            // identical empty items give a list with two rows.
            RegisteredDownloaders = new Caliburn.Micro.BindableCollection<DownloaderModelDesign>();
            RegisteredDownloaders.Add(new DownloaderModelDesign());
            RegisteredDownloaders.Add(new DownloaderModelDesign());
        }

        public SpiderModelDesign CurrentSpider
        {
            get; set;
        }

        public Caliburn.Micro.BindableCollection<DownloaderModelDesign> RegisteredDownloaders
        {
            get; set;
        }
    }

}
