using Caliburn.Micro;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.ViewModels
{
    /// <summary>
    /// Asks whether to stop the project that runs: Stop ends the run, Reconfigure ends it and
    /// opens the wizard on the project, Cancel lets it go on. In End mode the program is closing.
    /// </summary>
    public class StopConfirmViewModel : Screen, IStopConfirmViewModel
    {
        private readonly IEventAggregator _events;
        private StopDialogMode _dialogMode;
        private StopConfirmResult _resultState;
        private ProjectSchema _project;

        public StopConfirmViewModel(IEventAggregator events)
        {
            _events = events;
            DisplayName = "Stop the project";
        }

        /// <summary>
        /// The shell sets the mode each time it shows the dialog, so the answer starts as Cancel,
        /// which closing the dialog without a button also means.
        /// </summary>
        public StopDialogMode DialogMode
        {
            get { return _dialogMode; }
            set
            {
                _dialogMode = value;
                ResultState = StopConfirmResult.Cancel;
                NotifyOfPropertyChange(() => DialogMode);
                NotifyOfPropertyChange(() => DialogText);
                NotifyOfPropertyChange(() => CanReconfigure);
            }
        }

        public StopConfirmResult ResultState
        {
            get { return _resultState; }
            private set
            {
                _resultState = value;
                NotifyOfPropertyChange(() => ResultState);
            }
        }

        /// <summary>
        /// The project that runs.
        /// </summary>
        public ProjectSchema Project
        {
            get { return _project; }
            set
            {
                _project = value;
                NotifyOfPropertyChange(() => Project);
                NotifyOfPropertyChange(() => DialogText);
                NotifyOfPropertyChange(() => CanReconfigure);
            }
        }

        public string DialogText
        {
            get
            {
                var name = Project != null && !string.IsNullOrEmpty(Project.Name) ? "\"" + Project.Name + "\"" : "the project";
                return DialogMode == StopDialogMode.End
                    ? string.Format("NCollector Studio is closing while {0} is running. Stop the run and close, or cancel to keep it running?", name)
                    : string.Format("Stop running {0}, or stop it and change its settings? Cancel lets it run on.", name);
            }
        }

        /// <summary>
        /// Reconfiguring is offered only when the program is not closing.
        /// </summary>
        public bool CanReconfigure
        {
            get { return DialogMode == StopDialogMode.Stop && Project != null; }
        }

        public void Stop()
        {
            StopRun();
            ResultState = StopConfirmResult.Stop;
            TryClose(true);
        }

        public void Reconfigure()
        {
            StopRun();
            ResultState = StopConfirmResult.Reconfigure;
            _events.PublishOnUIThread(new ModifyProjectMessage(Project));
            TryClose(true);
        }

        public void Cancel()
        {
            ResultState = StopConfirmResult.Cancel;
            TryClose(false);
        }

        private static void StopRun()
        {
            var spider = IoC.Get<IShellViewModel>().CurrentSpider;
            if (spider != null)
            {
                spider.Stop();
            }
        }
    }
}
