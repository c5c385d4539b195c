/*
 * Empty marker type whose type alone signals confirming the wizard.
 */
namespace NCollector.ViewModels.Messages {
    public class ConfirmWizardMessage {
        public ConfirmWizardMessage() {
            
        }
    }
}
