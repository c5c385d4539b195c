/*
 * Message carrying a TaskbarItemProgressState value from System.Windows.Shell, given at
 * construction and settable afterwards.
 */
using System.Windows.Shell;

namespace NCollector.ViewModels.Messages {
    public class UpdateProgressStateMessage {
        public TaskbarItemProgressState ProgressState { get; set; }

        public UpdateProgressStateMessage(TaskbarItemProgressState progressState) {
            ProgressState = progressState;
        }
    }
}
