// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework.Conditions
{
    /// <summary>
    /// Met when the task's local file (LocalPath, or else the task's LocalPath, relative to the
    /// program folder) is missing or its file version is older than Version.
    /// </summary>
    public class FileVersionCondition : IUpdateCondition
    {
        public FileVersionCondition()
        {
            Attributes = new Dictionary<string, string>();
        }

        public IDictionary<string, string> Attributes { get; private set; }

        /// <summary>
        /// The version the feed offers.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Local file to compare; when empty the task's LocalPath is used.
        /// </summary>
        public string LocalPath { get; set; }

        public bool IsMet(IUpdateTask task)
        {
            var localPath = string.IsNullOrEmpty(LocalPath) ? task.LocalPath : LocalPath;
            var fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPath);
            if (!File.Exists(fullPath))
            {
                return true;
            }
            var info = FileVersionInfo.GetVersionInfo(fullPath);
            var localVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            return localVersion < new Version(Version);
        }
    }
}
