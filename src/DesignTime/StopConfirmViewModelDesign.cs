/*
 * Implements IStopConfirmViewModel with fixed outputs: ResultState always reports Cancel and
 * DialogText is a constant sample string.
 */
using NCollector.ViewModels;
using NCollector.ViewModels.Interfaces;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.DesignTime
{
    public class StopConfirmViewModelDesign : IStopConfirmViewModel
    {
        public StopConfirmViewModelDesign()
        {
        }

        /// <summary>
        /// Not set by the constructor, so it holds the enum's default value; Project likewise stays
        /// null.
        /// </summary>
        public StopDialogMode DialogMode
        {
            get; set;
        }

        public StopConfirmResult ResultState
        {
            get
            {
                return StopConfirmResult.Cancel;
            }
        }

        public ProjectSchema Project
        {
            get; set;
        }

        public string DialogText
        {
            get
            {
                return "Sample Dialog Text...";
            }
        }
    }
}
