using System.Windows.Shell;
using Caliburn.Micro;
using Garsalix.Net.NCollector.Core.Spider;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;

namespace NCollector.ViewModels
{
    /// <summary>
    /// The screen of the project that runs: the spider's figures, and Pause, Resume and Stop. Its
    /// state follows SpiderStateChangedMessage, and each state sets the taskbar progress.
    /// </summary>
    public class RunningProjectViewModel : Screen, IRunningProjectViewModel,
        IHandle<CurrentSpiderChangedMessage>,
        IHandle<SpiderStateChangedMessage>
    {
        private readonly IEventAggregator _events;
        private WebripperSpider _currentSpider;
        private bool _isRunning;
        private bool _isPaused;

        public RunningProjectViewModel(IEventAggregator events)
        {
            _events = events;
            DisplayName = "Running project";
            _events.Subscribe(this);
        }

        /// <summary>
        /// The spider whose figures the screen shows; null when no project runs.
        /// </summary>
        public WebripperSpider CurrentSpider
        {
            get { return _currentSpider; }
            private set
            {
                _currentSpider = value;
                NotifyOfPropertyChange(() => CurrentSpider);
                NotifyOfCommandChanges();
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                NotifyOfPropertyChange(() => IsRunning);
                NotifyOfCommandChanges();
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                _isPaused = value;
                NotifyOfPropertyChange(() => IsPaused);
                NotifyOfCommandChanges();
            }
        }

        /// <summary>
        /// Neither running nor paused.
        /// </summary>
        public bool IsStopped
        {
            get { return !IsRunning && !IsPaused; }
        }

        public bool CanPause
        {
            get { return CurrentSpider != null && IsRunning; }
        }

        public bool CanResume
        {
            get { return CurrentSpider != null && IsPaused; }
        }

        public bool CanStop
        {
            get { return CurrentSpider != null && !IsStopped; }
        }

        public void Pause()
        {
            CurrentSpider.Pause();
            _events.PublishOnUIThread(new SpiderStateChangedMessage(SpiderState.Paused));
        }

        public void Resume()
        {
            CurrentSpider.Resume();
            _events.PublishOnUIThread(new SpiderStateChangedMessage(SpiderState.Running));
        }

        /// <summary>
        /// Asks first: the shell shows the stop dialog, whose buttons stop the run or not.
        /// </summary>
        public void Stop()
        {
            _events.PublishOnUIThread(new DisplayStopDialogMessage(StopDialogMode.Stop));
        }

        public void Handle(CurrentSpiderChangedMessage message)
        {
            CurrentSpider = message.Spider;
        }

        /// <summary>
        /// The taskbar shows an indeterminate progress while the run goes on, a paused one while
        /// it is paused, and none once it has stopped.
        /// </summary>
        public void Handle(SpiderStateChangedMessage message)
        {
            IsRunning = message.SpiderState == SpiderState.Running;
            IsPaused = message.SpiderState == SpiderState.Paused;
            var progressState = IsRunning ? TaskbarItemProgressState.Indeterminate
                : IsPaused ? TaskbarItemProgressState.Paused : TaskbarItemProgressState.None;
            _events.PublishOnUIThread(new UpdateProgressStateMessage(progressState));
        }

        private void NotifyOfCommandChanges()
        {
            NotifyOfPropertyChange(() => IsStopped);
            NotifyOfPropertyChange(() => CanPause);
            NotifyOfPropertyChange(() => CanResume);
            NotifyOfPropertyChange(() => CanStop);
        }
    }
}
