/*
 * Starts the studio by routing every unhandled-exception source into one reporting path and
 * building each view model and service once into a type-keyed table, which Caliburn.Micro's IoC
 * reads through GetInstance. Only after the licence check passes does it show the shell and start
 * the background update check. The order in OnStartup matters: IoC must be wired before anything
 * resolves through it, and MainWindow stays null until the shell is shown, which the dispatcher
 * handler uses to tell a startup failure from a later one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Garsalix.Utils.Interfaces;
using NCollector.Helper;
using NCollector.License;
using NCollector.ViewModels;
using NCollector.ViewModels.Interfaces;
using NCollector.Wizard.ViewModels;
using NCollector.Wizard.ViewModels.Interfaces;
using Rhino.Licensing;

namespace NCollector
{
    /// <summary>
    /// The studio's start: creates every screen and service and registers each for its
    /// interface, checks the licence, then shows the shell window.
    /// </summary>
    public partial class App : Application
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(App));
        /// <summary>
        /// Holds exactly one object per requested type. Lookups match the type exactly, so an
        /// object is found only under each type it was registered for, which is why the wizard
        /// dialog is registered twice.
        /// </summary>
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Ties Caliburn.Micro's Execute to this UI dispatcher, so Execute.OnUIThread calls
            // from worker threads, such as the update check's dialog, run here.
            Execute.InitializeWithDispatcher();
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // An object thrown that is not an Exception reaches Report as null. These handlers
            // exist before the instances do, so a crash that early makes the reporter lookup in
            // Report throw, and Report catches and logs that.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => Report(args.ExceptionObject as Exception, "An unhandled exception occurred.");
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                Report(args.Exception, "A task's exception was not observed.");
                // Marking the exception observed keeps the runtime's escalation policy from
                // treating it as unhandled once it has been reported.
                args.SetObserved();
            };

            IoC.GetInstance = GetInstance;
            RegisterInstances();

            // The window stays closed unless a valid licence is found or installed.
            var shell = (ShellViewModel)IoC.Get<IShellViewModel>();
            string licensee;
            if (!IsLicensed(out licensee))
            {
                Shutdown();
                return;
            }
            shell.Licensee = licensee;

            IoC.Get<IWindowManager>().ShowWindow(shell);
            // Setting MainWindow makes OnMainWindowClose end the application when the shell
            // closes, and tells OnDispatcherUnhandledException that startup is over.
            MainWindow = shell.GetView() as Window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Runs after the shell is shown, so an available update appears as a dialog over it;
            // the check itself runs off the UI thread.
            IoC.Get<UpdateViewModel>().CheckForUpdates();
        }

        #region Instances

        /// <summary>
        /// Creates each class once. The pages and the main screen need the wizard dialog, so it
        /// comes first; it takes its pages from IoC only when it is configured.
        /// </summary>
        private void RegisterInstances()
        {
            // Each constructor takes instances created earlier in this method, so the order
            // follows the dependencies. The window manager and event aggregator come first, then
            // the wizard dialog and the screens main needs, then main and the wizard pages. The
            // shell, which needs main, comes last.
            var windowManager = Register<IWindowManager>(new WindowManager());
            var events = Register<IEventAggregator>(new EventAggregator());
            Register<ICallstackReporter>(new CallstackReporter());

            var wizardDialog = new WizardDialogViewModel(events, windowManager);
            Register<IWizardDialogViewModel>(wizardDialog);
            Register(wizardDialog);
            var authenticationBrowser = Register<IAuthenticationBrowserViewModel>(new AuthenticationBrowserViewModel(events));
            var importUrls = Register<IImportUrlsViewModel>(new ImportUrlsViewModel());
            var htmlFilterWizard = Register<IHtmlFilterWizardViewModel>(new HtmlFilterWizardViewModel());
            var imageViewer = Register<IImageViewerViewModel>(new ImageViewerViewModel());
            var home = Register<IHomeViewModel>(new HomeViewModel());
            var project = Register<IProjectViewModel>(new ProjectViewModel(events, windowManager, imageViewer));
            var main = Register<IMainViewModel>(new MainViewModel(home, project, events, windowManager, wizardDialog));

            Register<IProjectSetupWizardViewModel>(new ProjectSetupWizardViewModel(wizardDialog, authenticationBrowser, windowManager, importUrls, main));
            Register<IExtensionsWizardViewModel>(new ExtensionsWizardViewModel(wizardDialog));
            Register<IKeywordsWizardViewModel>(new KeywordsWizardViewModel(wizardDialog));
            Register<IParserOptionsWizardViewModel>(new ParserOptionsWizardViewModel(wizardDialog, windowManager, htmlFilterWizard));
            Register<ITranslatorOptionsWizardViewModel>(new TranslatorOptionsWizardViewModel(wizardDialog));
            Register<ISearchWizardViewModel>(new SearchWizardViewModel(wizardDialog, windowManager));
            Register<ISimpleSearchWizardViewModel>(new SimpleSearchWizardViewModel(wizardDialog, windowManager));

            Register<IRunningProjectViewModel>(new RunningProjectViewModel(events));
            Register<IStopConfirmViewModel>(new StopConfirmViewModel(events));
            Register(new UpdateViewModel(windowManager));
            Register<IShellViewModel>(new ShellViewModel(main, wizardDialog, events, windowManager));
        }

        private T Register<T>(T instance)
        {
            // Keyed by the generic argument, not the object's runtime type; registering the same T
            // again replaces the earlier object.
            _instances[typeof(T)] = instance;
            return instance;
        }

        /// <summary>
        /// The key argument is ignored, and an unregistered type throws rather than giving null, so
        /// a wrong lookup fails at its call.
        /// </summary>
        private object GetInstance(Type type, string key)
        {
            object instance;
            if (_instances.TryGetValue(type, out instance))
            {
                return instance;
            }
            throw new InvalidOperationException(string.Format("No instance of {0} is registered.", type));
        }

        #endregion

        #region Licence

        /// <summary>
        /// True when the local licence is valid, or when the prompt shown otherwise installs one
        /// that is, or continues a trial that has not expired.
        /// </summary>
        private bool IsLicensed(out string licensee)
        {
            var validator = LicensingDescription.CreateLicenseValidator(LicensingDescription.LocalLicenseFile);
            var reason = Validate(validator);
            licensee = validator.Name;
            if (reason == null)
            {
                return true;
            }

            // A second validator on the same file only loads its values, without the full
            // assertion. hasValidTrial is true only when loading succeeds, the licence is a Trial
            // and it expires after now in UTC: one expiring tomorrow counts, one that expired
            // yesterday does not.
            var trial = LicensingDescription.CreateLicenseValidator(LicensingDescription.LocalLicenseFile);
            var hasValidTrial = trial.TryLoadingLicenseValuesFromValidatedXml() && trial.LicenseType == LicenseType.Trial
                && trial.ExpirationDate > DateTime.UtcNow;
            var windowManager = IoC.Get<IWindowManager>();
            var prompt = new LicensePromptViewModel(windowManager)
            {
                Reason = reason,
                LicenseFile = LicensingDescription.DefaultLicenseFile,
                HasValidTrial = hasValidTrial
            };
            // ShowDialog gives a nullable result, and only an explicit true goes on, so closing
            // the prompt counts as declining.
            if (windowManager.ShowDialog(prompt) != true)
            {
                return false;
            }

            var installed = LicensingDescription.CreateLicenseValidator(prompt.LicenseFile);
            if (Validate(installed) == null)
            {
                licensee = installed.Name;
                return true;
            }
            // The file the prompt ended with is not valid, so the outcome falls back to the trial
            // found earlier.
            licensee = trial.Name;
            return hasValidTrial;
        }

        /// <summary>
        /// Null for a valid licence, else why it is not.
        /// </summary>
        private static string Validate(LicenseValidator validator)
        {
            // Every exception from the assertion, whatever its type, becomes its message, the
            // reason shown in the prompt.
            try
            {
                validator.AssertValidLicense();
                return null;
            }
            catch (Exception ex)
            {
                Log.ErrorMessage("The licence is not valid.", ex);
                return ex.Message;
            }
        }

        #endregion

        #region Unhandled exceptions

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Report(e.Exception, "An unhandled exception occurred on the UI thread.");
            MessageBox.Show("An unexpected error occurred: " + e.Exception.Message, "NCollector Studio", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
            // A failure before the shell window shows leaves nothing to carry on with.
            if (MainWindow == null)
            {
                Shutdown(1);
            }
        }

        /// <summary>
        /// Logs the exception and hands it to the crash reporter (which sends it only when
        /// reporting is switched on).
        /// </summary>
        private void Report(Exception exception, string message)
        {
            Log.ErrorMessage(message, exception);
            try
            {
                // The reporter comes from IoC, so this can fail before registration or when
                // reporting fails. Report itself never throws, which keeps the handlers that call
                // it from raising again.
                IoC.Get<ICallstackReporter>().ReportExceptionIfReportingEnabled(exception, message);
            }
            catch (Exception ex)
            {
                Log.ErrorMessage("Unable to report an exception.", ex);
            }
        }

        #endregion
    }
}
