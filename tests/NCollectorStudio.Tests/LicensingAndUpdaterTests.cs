/*
 * Checks licence validation and the appcast updater. A licence signed with a freshly generated RSA
 * key must be refused, and so must a missing licence file. The appcast reader turns feed items
 * into tasks whose conditions compare installers with the studio's version and other files with a
 * local copy. A full check and prepare cycle against a local test site must download the installer
 * and build a silent msiexec command. Each test instance owns a temp folder, created in the
 * constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Garsalix.NAppUpdate;
using NAppUpdate.Framework;
using NCollector.License;
using NCollector.Updater;
using Rhino.Licensing;
using Xunit;

namespace NCollectorStudio.Tests
{
    public class LicensingAndUpdaterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LicensingAndUpdaterTests-" + Guid.NewGuid().ToString("N"));

        public LicensingAndUpdaterTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StudioRefusesLicenceNotSignedWithItsKey()
        {
            using (var otherKey = new RSACryptoServiceProvider(2048))
            {
                // Only the signing key is wrong: the licence is well formed and expires a year
                // from now.
                var path = WriteSignedLicence(otherKey, "Standard", DateTime.UtcNow.AddYears(1), "Somebody");
                var validator = LicensingDescription.CreateLicenseValidator(path);

                // A bad signature leaves no licence values loaded, LicenseType stays None, and
                // AssertValidLicense throws the not-found exception.
                Assert.False(validator.TryLoadingLicenseValuesFromValidatedXml());
                Assert.Equal(LicenseType.None, validator.LicenseType);
                Assert.Throws<LicenseNotFoundException>(() => validator.AssertValidLicense());
                // A path with no file fails the same way as a bad signature.
                Assert.Throws<LicenseNotFoundException>(() => LicensingDescription.CreateLicenseValidator(Path.Combine(_folder, "missing.xml")).AssertValidLicense());
            }
        }

        [Fact]
        public void AppcastConditionsCompareInstallersWithTheStudioAndFilesWithTheLocalFile()
        {
            // The studio is 3.7.0.2917; NAppUpdate.Framework.dll beside the tests has file version 1.0.0.0.
            var tasks = new InstallerAwareAppcastReader().Read(Appcast(
                Item("http://127.0.0.1/NCollectorSetup.msi", "9.0.0.0"),
                Item("http://127.0.0.1/NCollectorSetup.exe", "3.0.0.0"),
                Item("http://127.0.0.1/NAppUpdate.Framework.dll", "0.9"),
                Item("http://127.0.0.1/NoSuchFile.dat", "0.9")));

            // An installer newer than the studio is due and an older one isn't. A file older than
            // the copy beside the tests isn't due. A file with no local copy is due.
            Assert.Equal(new[] { true, false, false, true }, tasks.Select(task => task.UpdateConditions.IsMet(task)));
            // LocalPath is the file name taken from the enclosure URL.
            Assert.Equal("NCollectorSetup.msi", tasks[0].LocalPath);
        }

        [Fact]
        public void UpdateIsDownloadedFromTheFeedUpToRunningTheInstaller()
        {
            var installer = Encoding.ASCII.GetBytes("installer bytes");
            using (var site = new TestSite())
            {
                site.Add("/appcast.xml", "application/rss+xml", Appcast(Item(site.BaseUrl + "NCollectorSetup.msi", "9.0.0.0"), Item(site.BaseUrl + "Old.msi", "1.0")));
                site.Add("/NCollectorSetup.msi", "application/octet-stream", installer);

                var manager = new UpdateManager { UpdateSource = site.BaseUrl + "appcast.xml", UpdateFeedReader = new InstallerAwareAppcastReader() };
                // Old.msi, at version 1.0, is not newer than the studio, so only the
                // NCollectorSetup.msi task is returned.
                var task = (SilentInstallerUpdateTask)manager.CheckForUpdates().Single();
                // PrepareUpdates downloads the installer into DownloadedFile.
                Assert.True(manager.PrepareUpdates());

                Assert.Equal(installer, File.ReadAllBytes(task.DownloadedFile));
                var startInfo = task.CreateInstallerStartInfo();
                Assert.Equal("msiexec", startInfo.FileName);
                // The quoted path survives spaces, /i installs the package, and /qn keeps the
                // install silent.
                Assert.Equal("/i \"" + task.DownloadedFile + "\" /qn", startInfo.Arguments);
                Directory.Delete(Path.GetDirectoryName(task.DownloadedFile), true);

                // Prepare returns false when the installer URL isn't served.
                Assert.False(new SilentInstallerUpdateTask { UpdateTo = site.BaseUrl + "gone.msi" }.Prepare());
            }
        }

        private static string Appcast(params string[] items)
        {
            // Declares the appcast prefix that Item's appcast:version element needs to parse.
            return "<rss xmlns:appcast=\"http://www.example.org/appcast\"><channel>" + string.Concat(items) + "</channel></rss>";
        }

        private static string Item(string url, string version)
        {
            return "<item><description>Version " + version + "</description><appcast:version>" + version +
                   "</appcast:version><enclosure url=\"" + url + "\" /></item>";
        }

        private string WriteSignedLicence(RSA key, string type, DateTime expiration, string name)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            // The expiration is written in UTC with XmlConvert.
            doc.LoadXml(string.Format("<license id=\"{0}\" expiration=\"{1}\" type=\"{2}\"><name>{3}</name></license>",
                Guid.NewGuid(), XmlConvert.ToString(expiration, XmlDateTimeSerializationMode.Utc), type, name));
            var signedXml = new SignedXml(doc) { SigningKey = key };
            // The empty URI signs the whole document. The enveloped transform leaves the signature
            // element out of the digest, so it can be appended inside the document afterwards.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            // The signature element is imported with its children into doc before it is appended.
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".xml");
            doc.Save(path);
            return path;
        }
    }
}
