/*
 * Sample object whose only property, CurrentSessionLevel, starts at 1 and can be set afterwards.
 */
using Garsalix.Net.NCollector.ConfigurationRepository;

namespace NCollector.DesignTime
{
    public class LinkQueueModelDesign
    {
        public LinkQueueModelDesign()
        {
            this.CurrentSessionLevel = 1;
        }

        public int CurrentSessionLevel { get; set; }
    }
}
