using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Garsalix.Utils.Interfaces;
using NAppUpdate.Framework.Conditions;
using NAppUpdate.Framework.Tasks;

namespace Garsalix.NAppUpdate
{
    /// <summary>
    /// Update task that downloads a file and applies it: an installer (.msi or .exe) is run
    /// silently, any other file replaces the file of the same name in the program folder.
    /// </summary>
    public class SilentInstallerUpdateTask : IUpdateTask
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(SilentInstallerUpdateTask));

        private string _localPath;

        public SilentInstallerUpdateTask()
        {
            UpdateConditions = new BooleanCondition();
        }

        /// <summary>
        /// Text shown to the user.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Address the update is downloaded from.
        /// </summary>
        public string UpdateTo { get; set; }

        /// <summary>
        /// File name of the update; when not set, the file name of UpdateTo.
        /// </summary>
        public string LocalPath
        {
            get { return _localPath ?? (UpdateTo == null ? null : Path.GetFileName(UpdateTo)); }
            set { _localPath = value; }
        }

        /// <summary>
        /// Conditions that must be met for the update to apply.
        /// </summary>
        public BooleanCondition UpdateConditions { get; private set; }

        /// <summary>
        /// Where Prepare saved the download; null before.
        /// </summary>
        public string DownloadedFile { get; private set; }

        /// <summary>
        /// True when the update is an installer (.msi or .exe).
        /// </summary>
        public bool IsInstaller
        {
            get
            {
                var extension = Path.GetExtension(LocalPath ?? string.Empty);
                return extension.Equals(".msi", StringComparison.OrdinalIgnoreCase)
                       || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Downloads UpdateTo into a new temporary folder, under LocalPath's file name.
        /// </summary>
        public bool Prepare()
        {
            try
            {
                var folder = Path.Combine(Path.GetTempPath(), "NCollectorUpdate-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, Path.GetFileName(LocalPath));
                using (var client = new WebClient())
                {
                    client.DownloadFile(UpdateTo, file);
                }
                DownloadedFile = file;
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorMessage("Failed to download the update from {0}", ex, UpdateTo);
                return false;
            }
        }

        /// <summary>
        /// The silent command line of the downloaded installer: msiexec /i "file" /qn for an .msi,
        /// "file" /S for an .exe.
        /// </summary>
        public ProcessStartInfo CreateInstallerStartInfo()
        {
            if (DownloadedFile == null || !IsInstaller)
            {
                throw new InvalidOperationException("No installer has been downloaded.");
            }
            if (Path.GetExtension(DownloadedFile).Equals(".msi", StringComparison.OrdinalIgnoreCase))
            {
                return new ProcessStartInfo("msiexec", "/i \"" + DownloadedFile + "\" /qn");
            }
            return new ProcessStartInfo(DownloadedFile, "/S");
        }

        /// <summary>
        /// Starts the installer silently and returns, or copies a plain file into the program folder.
        /// </summary>
        public bool Execute()
        {
            try
            {
                if (DownloadedFile == null)
                {
                    throw new InvalidOperationException("The update has not been downloaded.");
                }
                if (IsInstaller)
                {
                    using (Process.Start(CreateInstallerStartInfo()))
                    {
                    }
                }
                else
                {
                    File.Copy(DownloadedFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(LocalPath)), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorMessage("Failed to apply the update {0}", ex, LocalPath);
                return false;
            }
        }
    }
}
