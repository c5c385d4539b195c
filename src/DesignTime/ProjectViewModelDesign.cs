/*
 * Implements IProjectViewModel with sample data: a persisted project model named in the
 * constructor and a ProjectSchema marked as a mirror project. Its members hold no logic, and
 * RowsSelected ignores its argument.
 */
using Caliburn.Micro;
using NCollector.Model;
using NCollector.ViewModels.Interfaces;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.DesignTime
{
    public class ProjectViewModelDesign : IProjectViewModel
    {
        public ProjectViewModelDesign()
        {
            this.PersistedProjectModel = new PersistedProjectModel();
            PersistedProjectModel.Name = "Design Time Created";
            Project = new ProjectSchema { Name= "Default Name" };
            Project.ProjectType = SchemaProjectType.MIRROR;
        }


        public PersistedProjectModel PersistedProjectModel
        {
            get; set;
        }

        /// <summary>
        /// Its private setter is not called here, so it stays null and is separate from
        /// Project.ProjectType.
        /// </summary>
        public string ProjectType { get; private set; }

        public void RowsSelected(System.Collections.IList selectedRows)
        {
        }

        public int SelectedTabIndex
        {
            get;
            set;
        }

        public ProjectSchema Project
        {
            get;
            set;
        }


        /// <summary>
        /// Has no value of its own; it reads the persisted model's name, so it follows that model
        /// and needs PersistedProjectModel to be non-null.
        /// </summary>
        public string Title
        {
            get { return this.PersistedProjectModel.Name; }
        }
    }
}
