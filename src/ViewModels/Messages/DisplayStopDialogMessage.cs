/*
 * Message carrying a StopDialogMode fixed at construction; DialogMode is read-only, so the mode
 * cannot change afterwards.
 */
namespace NCollector.ViewModels.Messages {
    public class DisplayStopDialogMessage {
        private StopDialogMode _dialogMode;

        public DisplayStopDialogMessage( StopDialogMode dialogMode ) {
            _dialogMode = dialogMode;
        }

        public StopDialogMode DialogMode {
            get { return _dialogMode; }
        }
    }
}
