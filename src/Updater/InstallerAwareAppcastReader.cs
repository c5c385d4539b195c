/*
 * Turns an RSS appcast feed into update tasks, one SilentInstallerUpdateTask per channel item.
 * Items that point at an .exe or .msi are gated on being newer than this assembly's version, and
 * other items use a FileVersionCondition. Description and Version keep the values of the last item
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garsalix.NAppUpdate;
using NAppUpdate.Framework.Conditions;
using NAppUpdate.Framework.FeedReaders;
using NAppUpdate.Framework.Tasks;

namespace NCollector.Updater {
    public class InstallerAwareAppcastReader : IUpdateFeedReader {
        public string Description { get; private set; }
        public string Version { get; private set; }

        public IList<IUpdateTask> Read(string feed) {
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced in the feed are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(feed);

            var nodes = doc.SelectNodes("/rss/channel/item");

            var items = new List<IUpdateTask>();
            foreach (XmlNode xmlNode in nodes) {
                var fileUpdateTask = new SilentInstallerUpdateTask();

                // Each item needs description, enclosure with url, and appcast:version elements,
                // because they are read without null checks.
                fileUpdateTask.Description = xmlNode["description"].InnerText;
                Description = fileUpdateTask.Description;

                string fileUrl = xmlNode["enclosure"].Attributes["url"].Value;
                fileUpdateTask.UpdateTo = fileUrl;

                Version = xmlNode["appcast:version"].InnerText;

                // The extension match is case-sensitive, so a url ending in .EXE takes the
                // file-version branch.
                if (".exe".Equals(Path.GetExtension(fileUrl)) || ".msi".Equals(Path.GetExtension(fileUrl))) {
                    // A url ending in /setup.msi gives a LocalPath of setup.msi.
                    fileUpdateTask.LocalPath = Path.GetFileName(fileUrl);

                    var applicationVersionCondition = new ApplicationVersionCondition(GetType().Assembly.GetName().Version.ToString());
                    applicationVersionCondition.Attributes.Add("version", Version);

                    fileUpdateTask.UpdateConditions.AddCondition(applicationVersionCondition, BooleanCondition.ConditionType.AND);
                }
                else {
                    var fileVersionCondition = new FileVersionCondition();
                    fileVersionCondition.Version = Version;

                    fileUpdateTask.UpdateConditions.AddCondition(fileVersionCondition, BooleanCondition.ConditionType.AND);
                }

                items.Add(fileUpdateTask);
            }

            return items;
        }
    }
}
