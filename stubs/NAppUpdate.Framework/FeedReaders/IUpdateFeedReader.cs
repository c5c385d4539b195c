// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using System.Collections.Generic;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework.FeedReaders
{
    /// <summary>
    /// Turns the text of an update feed into update tasks.
    /// </summary>
    public interface IUpdateFeedReader
    {
        IList<IUpdateTask> Read(string feed);
    }
}
