/*
 * Message carrying a SpiderState value that is set by the constructor and has a public setter.
 */
namespace NCollector.ViewModels.Messages {
    public class SpiderStateChangedMessage {
        public SpiderState SpiderState { get; set; }

        public SpiderStateChangedMessage(SpiderState spiderState) {
            SpiderState = spiderState;
        }
    }
}
