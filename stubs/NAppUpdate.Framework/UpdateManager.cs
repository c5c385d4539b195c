// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using NAppUpdate.Framework.FeedReaders;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework
{
    /// <summary>
    /// Fetches the update feed, keeps the tasks whose conditions are met, downloads and applies them.
    /// </summary>
    public class UpdateManager
    {
        private static readonly UpdateManager _instance = new UpdateManager();

        public UpdateManager()
        {
            UpdatesAvailable = new List<IUpdateTask>();
        }

        /// <summary>
        /// The program's update manager.
        /// </summary>
        public static UpdateManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Address of the update feed.
        /// </summary>
        public string UpdateSource { get; set; }

        /// <summary>
        /// Reader that turns the feed into tasks.
        /// </summary>
        public IUpdateFeedReader UpdateFeedReader { get; set; }

        /// <summary>
        /// Tasks found by the last CheckForUpdates whose conditions are met.
        /// </summary>
        public IList<IUpdateTask> UpdatesAvailable { get; private set; }

        /// <summary>
        /// Downloads the feed from UpdateSource (throws WebException when it can't be reached),
        /// reads it and returns the tasks whose conditions are met (also kept in UpdatesAvailable).
        /// </summary>
        public IList<IUpdateTask> CheckForUpdates()
        {
            string feed;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                feed = client.DownloadString(UpdateSource);
            }
            UpdatesAvailable = UpdateFeedReader.Read(feed).Where(task => task.UpdateConditions.IsMet(task)).ToList();
            return UpdatesAvailable;
        }

        /// <summary>
        /// Downloads every available update; false as soon as one fails.
        /// </summary>
        public bool PrepareUpdates()
        {
            return UpdatesAvailable.All(task => task.Prepare());
        }

        /// <summary>
        /// Applies every prepared update; false as soon as one fails.
        /// </summary>
        public bool ApplyUpdates()
        {
            return UpdatesAvailable.All(task => task.Execute());
        }
    }
}
