/*
 * Reports an update as applicable only when its "version" attribute, parsed as System.Version, is
 * strictly greater than the application version given to the constructor.
 */
using System.Collections.Generic;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Conditions;
using NAppUpdate.Framework.Tasks;

namespace NCollector.Updater {
    public class ApplicationVersionCondition : IUpdateCondition {
        private readonly string _applicationVersion;

        public ApplicationVersionCondition(string applicationVersion) {
            _applicationVersion = applicationVersion;
            Attributes = new Dictionary<string, string>();
        }

        public bool IsMet(IUpdateTask task) {
            // Without a "version" attribute the condition fails rather than throwing.
            if (!Attributes.ContainsKey("version")) {
                return false;
            }
            var applicationVersion = new System.Version(_applicationVersion);
            // Example: attribute "1.2.0" against application "1.1.5" gives true; equal versions
            // give false.
            var isNewVersion =  new System.Version(Attributes["version"]) > applicationVersion;
            return isNewVersion;
        }

        public IDictionary<string, string> Attributes { get; private set; }
    }
}
