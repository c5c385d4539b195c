/*
 * Message carrying the ProjectSchema to modify, passed to the constructor and settable later.
 */
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.ViewModels.Messages {
    public class ModifyProjectMessage {
        public ProjectSchema Project { get; set; }

        public ModifyProjectMessage(ProjectSchema project) {
            Project = project;
        }
    }
}
