using System.Collections;
using NCollector.Model;

namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Main interface for project view models
    /// </summary>
    public interface IProjectViewModel
    {
        PersistedProjectModel PersistedProjectModel { get; set; }
        string ProjectType { get;}
        /// <summary>
        /// Takes a non-generic IList, so the rows arrive untyped and must be cast.
        /// </summary>
        void RowsSelected(IList selectedRows);
    }
}
