/*
 * Sample progress data whose four values are fixed in the constructor.
 */
using System.Windows;
using Garsalix.Net.NCollector.Core.Spider;

namespace NCollector.DesignTime
{
    public class ProgressingComponentModelDesign
    {
        public ProgressingComponentModelDesign()
        {
            this.PhaseDescription = "Designtime Phase";
            this.CurrentItem = 10;
            this.TotalItems = 101;
            // Percent is assigned directly and not worked out from the item counts; 10 of 101
            // items would be about 9.9 percent, while this shows 60.
            this.Percent = 60;
        }

        // Properties

        public string PhaseDescription
        {
            get; set;
        }

        public int CurrentItem
        {
            get; set;
        }

        public int TotalItems
        {
            get; set;
        }

        public int Percent
        {
            get; set;
        }
    }
}
