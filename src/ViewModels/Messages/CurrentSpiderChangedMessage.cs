/*
 * Message carrying a WebripperSpider instance that is set at construction and can be reassigned
 * through the public setter.
 */
using Garsalix.Net.NCollector.Core.Spider;

namespace NCollector.ViewModels.Messages {
    public class CurrentSpiderChangedMessage {
        public WebripperSpider Spider { get; set; }

        public CurrentSpiderChangedMessage(WebripperSpider spider) {
            Spider = spider;
        }
    }
}
