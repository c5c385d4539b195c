// Stand-in for Rhino.Licensing (the licence library the studio checks its licence with):
// only the members the studio calls, written from its callers. A licence is an XML file
// <license id=".." expiration=".." type=".."><name>..</name><Signature xmlns="http://www.w3.org/2000/09/xmldsig#">..</Signature></license>
// whose enveloped XML signature must verify against the RSA public key given to the validator.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;

namespace Rhino.Licensing
{
    /// <summary>
    /// Validates a signed licence file against an RSA public key (an RSAKeyValue XML string).
    /// </summary>
    public class LicenseValidator
    {
        private static readonly TimeSpan FutureCheckInterval = TimeSpan.FromMinutes(30);

        private readonly string _publicKey;
        private readonly string _licensePath;
        private bool _futureChecksDisabled;
        private Timer _futureCheckTimer;

        public LicenseValidator(string publicKey, string licensePath)
        {
            _publicKey = publicKey;
            _licensePath = licensePath;
        }

        /// <summary>
        /// Raised when a later check finds that a licence that passed AssertValidLicense is no longer valid.
        /// </summary>
        public event Action LicenseInvalidated;

        /// <summary>
        /// Licence type (None until a licence has been loaded).
        /// </summary>
        public LicenseType LicenseType { get; private set; }

        /// <summary>
        /// Expiration date of the licence (UTC).
        /// </summary>
        public DateTime ExpirationDate { get; private set; }

        /// <summary>
        /// The licensee's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Stops the periodic re-check that AssertValidLicense otherwise starts.
        /// </summary>
        public void DisableFutureChecks()
        {
            _futureChecksDisabled = true;
            if (_futureCheckTimer != null)
            {
                _futureCheckTimer.Dispose();
                _futureCheckTimer = null;
            }
        }

        /// <summary>
        /// Throws LicenseNotFoundException unless the file exists, is signed with the public key's
        /// private half, and has not expired.
        /// </summary>
        public void AssertValidLicense()
        {
            if (!File.Exists(_licensePath))
            {
                throw new LicenseNotFoundException("The licence file " + _licensePath + " was not found.");
            }
            if (!TryLoadingLicenseValuesFromValidatedXml())
            {
                throw new LicenseNotFoundException("The licence file " + _licensePath + " is not a valid signed licence.");
            }
            if (ExpirationDate < DateTime.UtcNow)
            {
                throw new LicenseNotFoundException("The licence expired on " + ExpirationDate.ToShortDateString() + ".");
            }
            if (!_futureChecksDisabled && _futureCheckTimer == null)
            {
                _futureCheckTimer = new Timer(state => CheckAgain(), null, FutureCheckInterval, FutureCheckInterval);
            }
        }

        /// <summary>
        /// Loads the licence values from the file if its signature verifies; returns false (and
        /// loads nothing) when the file is missing, malformed or not signed with the key.
        /// </summary>
        public bool TryLoadingLicenseValuesFromValidatedXml()
        {
            try
            {
                if (!File.Exists(_licensePath))
                {
                    return false;
                }
                var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                doc.Load(_licensePath);
                if (!IsSignedWithKey(doc))
                {
                    return false;
                }

                var license = doc.DocumentElement;
                LicenseType = (LicenseType)Enum.Parse(typeof(LicenseType), license.GetAttribute("type"), true);
                ExpirationDate = XmlConvert.ToDateTime(license.GetAttribute("expiration"), XmlDateTimeSerializationMode.Utc);
                var name = license["name"];
                Name = name == null ? null : name.InnerText;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsSignedWithKey(XmlDocument doc)
        {
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "license")
            {
                return false;
            }
            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
            {
                return false;
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(_publicKey);
                var signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)signatures[0]);
                // The signature must cover the whole document (an enveloped reference to "").
                return signedXml.SignedInfo.References.Count == 1
                       && ((Reference)signedXml.SignedInfo.References[0]).Uri == ""
                       && signedXml.CheckSignature(rsa);
            }
        }

        private void CheckAgain()
        {
            try
            {
                AssertValidLicense();
            }
            catch (LicenseNotFoundException)
            {
                DisableFutureChecks();
                var handler = LicenseInvalidated;
                if (handler != null)
                {
                    handler();
                }
            }
        }
    }
}
