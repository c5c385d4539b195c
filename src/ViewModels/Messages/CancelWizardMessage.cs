/*
 * Empty marker type whose type alone signals cancelling the wizard.
 */
namespace NCollector.ViewModels.Messages {
    public class CancelWizardMessage {
        public CancelWizardMessage() {
            
        }
    }
}
