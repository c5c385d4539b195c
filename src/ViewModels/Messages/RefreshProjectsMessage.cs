/*
 * Message carrying the project file path to select, given at construction; the property stays
 * settable.
 */
namespace NCollector.ViewModels.Messages {
    public class RefreshProjectsMessage {
        public string ProjectFileToSelect { get; set; }

        public RefreshProjectsMessage(string projectFileToSelect) {
            ProjectFileToSelect = projectFileToSelect;
        }
    }
}
