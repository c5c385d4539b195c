#region

using System;
using System.IO;
using Rhino.Licensing;

#endregion

namespace NCollector.License
{
    /// <summary>
    /// Licensing class to validate licenses
    /// </summary>
    public class LicensingDescription
    {
        #region Public Methods

        /// <summary>
        /// Builds a validator for the given license file, checked against the public key embedded
        /// in this assembly.
        /// </summary>
        public static LicenseValidator CreateLicenseValidator(string licenseFile)
        {
            return new LicenseValidator(PublicKey, licenseFile);
        }

        #endregion

        #region Public Properties




        /// <summary>
        /// public key from the assembly manifest
        /// </summary>
        public static string PublicKey
        {
            get
            {
                // Reads the key on every access, so each call reopens the manifest resource; the
                // resource name must match the embedded resource name exactly.
                using (Stream stream =
                    typeof(LicensingDescription).Assembly.
                                        GetManifestResourceStream("NCollector.Key.public"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Default license file of NCollector Studio (in the app data directory)
        /// </summary>
        public static string DefaultLicenseFile
        {
            get { return Path.Combine(SettingsDirectory, "license.xml"); }
        }

        /// <summary>
        /// Get shared settings directory
        /// (Local app data dir + directory named NCollector)
        /// </summary>
        public static string SettingsDirectory
        {
            get
            {
                // Uses the per-user local application data folder, not the roaming profile.
                String documentsFolder =
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                String directory = Path.Combine(documentsFolder, "NCollector");
                // Creates the folder on first access so callers can write license.xml into it
                // without checking first.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        /// <summary>
        /// local license file of NCollector Studio (in the application directory)
        /// </summary>
        public static string LocalLicenseFile
        {
            get
            {
                // A license.xml beside the executable takes precedence; only when it is absent
                // does lookup fall back to the per-user settings folder.
                string licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.xml");

                if (!File.Exists(licensePath))
                {
                    return DefaultLicenseFile;
                }
                else
                {
                    return licensePath;
                }
            }
        }

        #endregion
    }
}
