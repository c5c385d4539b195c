/*
 * Message carrying a project file path that is set by the constructor and can be changed
 * afterwards.
 */
namespace NCollector.ViewModels.Messages {
    public class RunProjectConsoleMessage {
        public string ProjectFilePath { get; set; }

        public RunProjectConsoleMessage(string projectFilePath) {
            ProjectFilePath = projectFilePath;
        }
    }
}
