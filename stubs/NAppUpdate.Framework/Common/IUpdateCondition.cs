// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using System.Collections.Generic;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework.Common
{
    /// <summary>
    /// A condition that decides whether an update task applies.
    /// </summary>
    public interface IUpdateCondition
    {
        /// <summary>
        /// Attributes of the condition as read from the feed (for instance "version").
        /// </summary>
        IDictionary<string, string> Attributes { get; }

        /// <summary>
        /// True when the task should be applied.
        /// </summary>
        bool IsMet(IUpdateTask task);
    }
}
