/*
 * Message carrying the ProjectSchema to run, passed to the constructor and settable later.
 */
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.ViewModels.Messages {
    public class RunProjectMessage {
        public ProjectSchema Project { get; set; }

        public RunProjectMessage(ProjectSchema project) {
            Project = project;
        }
    }
}
