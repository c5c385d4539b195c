/*
 * Empty marker type whose type alone signals going home.
 */
namespace NCollector.ViewModels.Messages {
    public class GoHomeMessage {
        public GoHomeMessage() {
            
        }
    }
}
