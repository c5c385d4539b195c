/*
 * Runs a license prompt dialog with three exits: quitting closes it with false, continuing the
 * trial closes it with true, and browsing for a license file closes it with true only when the
 * chosen file validates and ends up at LicenseFile. Validation and copy problems are reported
 * through ValidationResult, which the view shows. ContinueTrialText reads the local license again
 * on every get, and the HasValidTrial setter makes bound views re-read it. LicenseFile has to be
 * set before browsing, because it is the copy target.
 */
using System;
using System.IO;
using System.Windows;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using Caliburn.Micro;
using NCollector.Extensions;
using NCollector.License;

namespace NCollector.ViewModels
{
    public class LicensePromptViewModel : Screen
    {
        #region Dependency Injected Services / Factories

        /// <summary>
        /// Used only to show the access-error message box in BrowseForLicense.
        /// </summary>
        private readonly IWindowManager _windowManager;

        #endregion

        public LicensePromptViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        private string _reason;
        public string Reason
        {
            get { return _reason; }
            set
            {
                _reason = value;
                NotifyOfPropertyChange(() => Reason);
            }
        }

        public string Title
        {
            get { return "NCollector Studio - License Check"; }
        }

        private string _validationResult;
        public string ValidationResult
        {
            get { return _validationResult; }
            set
            {
                _validationResult = value;
                NotifyOfPropertyChange(() => ValidationResult);
            }
        }

        /// <summary>
        /// Destination path for an accepted license, and the target of the self-copy check. It
        /// raises no change notification because it is not meant to be bound.
        /// </summary>
        private string _licenseFile;
        public string LicenseFile
        {
            get { return _licenseFile; }
            set { _licenseFile = value; }
        }

        private bool _hasValidTrial;

        public bool HasValidTrial
        {
            get { return _hasValidTrial; }
            set
            {
                _hasValidTrial = value;
                NotifyOfPropertyChange(() => HasValidTrial);
                // ContinueTrialText is a computed property, so a notification is raised for it
                // whenever the trial flag changes.
                NotifyOfPropertyChange(() => ContinueTrialText);
            }
        }

        public string ContinueTrialText
        {
            get {
                // A new validator is built over the local license file on each read, so the shown
                // expiry date always reflects the file on disk.
                var trialValidator = LicensingDescription.CreateLicenseValidator(LicensingDescription.LocalLicenseFile);
                trialValidator.TryLoadingLicenseValuesFromValidatedXml();
                if (trialValidator.LicenseType == Rhino.Licensing.LicenseType.Trial)
                {
                    return
                        string.Format(
                            "The Trial license will expire on {0}. Click to continue your trial period.",
                            trialValidator.ExpirationDate.ToShortDateString());
                }
                // Non-trial licenses get empty text, so nothing about the trial is displayed.
                return string.Empty;
            }
        }

        public void Quit()
        {
            // TryClose with false or true becomes the dialog result seen by whoever opened this
            // screen as a dialog.
            TryClose(false);
        }

        public void ContinueTrial()
        {
            TryClose(true);
        }

        public void BrowseForLicense()
        {
            try
            {
                if (GetLicenseFromFile())
                {
                    // Closes through the hosting Window with DialogResult set to true so the
                    // caller knows a license was installed. On false, the dialog stays open with
                    // ValidationResult explaining why.
                    var window = (Window) GetView();
                    window.DialogResult = true;
                    window.Close();
                }
            }
            catch (System.UnauthorizedAccessException accEx)
            {
                // Access failures that escape the browse call are shown in a message box instead
                // of in ValidationResult.
                _windowManager.ShowMetroMessageBox("Could not save license file:" + Environment.NewLine + accEx.Message, "NCollector Studio", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Returns true only if a file was picked, passed validation, and is in place at
        /// LicenseFile. Cancelling the picker or any failure returns false.
        /// </summary>
        public bool GetLicenseFromFile()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "License Files (*.xml)|*.xml|All files (*.*)|*.*",
                    Title = "Locate Your License",
                    RestoreDirectory = true
                };

            if (openFileDialog.ShowDialog() == true)
            {
                var validator = LicensingDescription.CreateLicenseValidator(openFileDialog.FileName);
                // Turns off the validator's later re-checks, since only the single assertion below
                // is needed.
                validator.DisableFutureChecks();

                try
                {
                    validator.AssertValidLicense();
                }
                catch (Rhino.Licensing.LicenseNotFoundException)
                {
                    ValidationResult = "The file you selected is not a valid license.";
                    // The license type is still inspected after the failure, so an expired trial
                    // gets an extra line of explanation.
                    if (validator.LicenseType == Rhino.Licensing.LicenseType.Trial)
                    {
                        ValidationResult += Environment.NewLine + "The trial period has expired!";
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    ValidationResult = "The file you selected is not a valid license.";
                    ValidationResult += Environment.NewLine + ex.Message;
                    return false;
                }

                try
                {
                    // The copy is skipped when the chosen file already is the target. The
                    // comparison uses full paths and ignores case, so "c:\lic\a.xml" and
                    // "C:\LIC\A.XML" count as the same file. Copying a file onto itself would
                    // otherwise throw.
                    if (Path.GetFullPath(openFileDialog.FileName).Equals(Path.GetFullPath(LicenseFile),StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        // Overwrite is true, so any earlier license at the target is replaced.
                        File.Copy(openFileDialog.FileName, LicenseFile, true);
                    }
                }
                catch (Exception ex)
                {
                    ValidationResult =
                        "The file you selected is a valid license but the application could not copy it to its permanent location because: ";
                    ValidationResult += Environment.NewLine + ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }

        public void PurchaseLicense()
        {
            WebPageSpawner.SpawnWebpage("http://www.vendor.example/Purchase");
        }

        public void RequestTrial()
        {
            WebPageSpawner.SpawnWebpage("http://www.vendor.example/Products/RequestTrial");
        }

        public void ResendLicense()
        {
            WebPageSpawner.SpawnWebpage("http://www.vendor.example/Contact/ResendLicense");
        }
    }
}
