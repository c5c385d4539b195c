// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using NAppUpdate.Framework.Conditions;

namespace NAppUpdate.Framework.Tasks
{
    /// <summary>
    /// One update: a file to fetch and apply, under conditions.
    /// </summary>
    public interface IUpdateTask
    {
        /// <summary>
        /// Text shown to the user.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Name of the file this task updates, relative to the program folder.
        /// </summary>
        string LocalPath { get; }

        /// <summary>
        /// Conditions that must be met for the task to apply.
        /// </summary>
        BooleanCondition UpdateConditions { get; }

        /// <summary>
        /// Downloads what the task needs; false (and logged) on failure.
        /// </summary>
        bool Prepare();

        /// <summary>
        /// Applies the prepared update; false (and logged) on failure.
        /// </summary>
        bool Execute();
    }
}
