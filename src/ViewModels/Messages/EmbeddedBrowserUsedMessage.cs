/*
 * Empty marker type whose type alone signals that the embedded browser was used.
 */
namespace NCollector.ViewModels.Messages {
    public class EmbeddedBrowserUsedMessage {
        public EmbeddedBrowserUsedMessage() {
            
        }
    }
}
