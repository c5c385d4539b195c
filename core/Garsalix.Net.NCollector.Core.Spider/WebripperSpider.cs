/*
 * Crawls one project breadth first: each level's links are processed in order, links found on
 * pages and feeds go to the next level, and links found in style sheets and scripts are appended
 * to the level being walked. For each link, Process asks CrawlRules for a decision, checks
 * robots.txt, reuses files an earlier run saved, fetches through HttpFetcher, and then scans,
 * records the outcome in SessionLinkRepository and writes the file to a path from
 * LocalPathBuilder. A set of seen addresses keeps any address from being queued twice in one run.
 * After the crawl, the documents this run saved have their links rewritten to relative local
 * paths, and progress is written about every two seconds and at the end. Run is called once on its
 * own thread; Pause, Resume and Stop can come from other threads and take effect between links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.XPath;
using Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using HtmlAgilityPack;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// The crawler: runs one project level by level from its start addresses, scans pages for
    /// links, saves the files the project's rules want, and records every link and the run's
    /// figures in the target folder (SessionLinkRepository, ProjectStateRepository) and its steps
    /// in the project's own log beside the main log. A run after a stop starts again from the
    /// start addresses and skips the files already saved.
    /// </summary>
    public class WebripperSpider : NotifyingObject, ISpider
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(WebripperSpider));

        /// <summary>
        /// The site's icon is saved under this name in the target folder, where the project
        /// screen looks for it.
        /// </summary>
        public const string FavouriteIconFileName = "favicon.ico";

        /// <summary>
        /// The crawl loop writes progress only when more than this time has passed since the last
        /// write; progress is also always written before the first link and after the last one.
        /// </summary>
        private static readonly TimeSpan SaveInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Maps every byte to exactly one character and back, so a saved file read and written with
        /// it changes only where the translation edits the text, whatever its real encoding.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        /// <summary>
        /// Passed to LocalPathBuilder as reserved names, because the repositories' files, their
        /// .tmp companions and the site icon share the target folder with the downloaded files.
        /// </summary>
        private static readonly string[] _reservedNames =
        {
            SessionLinkRepository.FileName, SessionLinkRepository.FileName + ".tmp", ProjectStateRepository.FileName, ProjectStateRepository.FileName + ".tmp", FavouriteIconFileName
        };

        private readonly ProjectSchema _project;
        /// <summary>
        /// Set while the run is not paused; the crawl loop waits on it before each link. It is also
        /// the lock object that Run, Pause, Resume and Stop use for their flags.
        /// </summary>
        private readonly ManualResetEvent _notPaused = new ManualResetEvent(true);
        /// <summary>
        /// One robots.txt per scheme, host and port, compared without regard to case; a null entry
        /// means it could not be fetched, and such a site allows everything. Each site is fetched
        /// at most once per run, failures included.
        /// </summary>
        private readonly Dictionary<string, RobotsTxt> _robots = new Dictionary<string, RobotsTxt>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every address queued in this run, start addresses included, compared ordinally. It is
        /// not filled from earlier runs, so a resumed run meets its links again and relies on
        /// KeepCached to skip the files already saved.
        /// </summary>
        private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The documents this run wrote, with their kind and the address that answered;
        /// TranslateSavedDocuments rewrites them after the crawl.
        /// </summary>
        private readonly List<Tuple<SessionLink, ContentKind, Uri>> _savedDocuments = new List<Tuple<SessionLink, ContentKind, Uri>>();
        /// <summary>
        /// Volatile because Stop sets it on another thread while the crawl loop reads it between
        /// links.
        /// </summary>
        private volatile bool _stopRequested;
        private bool _hasRun;
        /// <summary>
        /// Set by CountKept; both crawl loops test it, so the link in hand finishes and no further
        /// link starts.
        /// </summary>
        private bool _downloadLimitReached;
        /// <summary>
        /// Files counted against DownloadLimit: saved, previewed and already in cache alike.
        /// </summary>
        private int _filesKept;
        private HttpFetcher _fetcher;
        private SessionLinkRepository _links;
        private LocalPathBuilder _paths;
        private StreamWriter _projectLog;
        private Stopwatch _stopwatch;
        private DateTime _lastSave;
        private bool _isRunning;
        private bool _isPaused;
        private bool _isStopped;
        private int _currentSessionLevel;
        private int _totalPagesScanned;
        private int _linksProcessed;
        private int _failedLinkDownloads;
        private int _filesAlreadyInCache;
        private long _totalBytesDownloaded;
        private long _bytesDownloaded;
        private string _favouriteIcon;

        /// <summary>
        /// Chosen from the response's MIME type, or from the extension when the type says nothing.
        /// It decides how a fetched file is scanned and translated; Other files are saved but never
        /// scanned or rewritten.
        /// </summary>
        private enum ContentKind
        {
            Html,
            Css,
            Javascript,
            Feed,
            Other
        }

        /// <summary>
        /// Only stores the project and creates the rules, statistics and progress objects; the
        /// target folder, the logs and the repositories are opened when Run starts.
        /// </summary>
        public WebripperSpider(ProjectSchema project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            _project = project;
            RulesEngine = new CrawlRules(project);
            Statistics = new SpiderStatistics();
            CurrentProgressingComponent = new ProgressingComponent();
        }

        /// <summary>
        /// Raised when Run ends, normally or after Stop.
        /// </summary>
        public event EventHandler RunCompleted;

        public ProjectSchema CurrentConfiguration
        {
            get { return _project; }
        }

        public CrawlRules RulesEngine { get; private set; }
        public SpiderStatistics Statistics { get; private set; }
        public ProgressingComponent CurrentProgressingComponent { get; private set; }

        public bool IsRunning
        {
            get { return _isRunning; }
            private set
            {
                _isRunning = value;
                NotifyOfPropertyChange(() => IsRunning);
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            private set
            {
                _isPaused = value;
                NotifyOfPropertyChange(() => IsPaused);
            }
        }

        public bool IsStopped
        {
            get { return _isStopped; }
            private set
            {
                _isStopped = value;
                NotifyOfPropertyChange(() => IsStopped);
            }
        }

        /// <summary>
        /// The level whose links are being processed; start addresses are level 1.
        /// </summary>
        public int CurrentSessionLevel
        {
            get { return _currentSessionLevel; }
            private set
            {
                _currentSessionLevel = value;
                NotifyOfPropertyChange(() => CurrentSessionLevel);
            }
        }

        public int TotalPagesScanned
        {
            get { return _totalPagesScanned; }
            private set
            {
                _totalPagesScanned = value;
                NotifyOfPropertyChange(() => TotalPagesScanned);
            }
        }

        public int LinksProcessed
        {
            get { return _linksProcessed; }
            private set
            {
                _linksProcessed = value;
                NotifyOfPropertyChange(() => LinksProcessed);
            }
        }

        public int FailedLinkDownloads
        {
            get { return _failedLinkDownloads; }
            private set
            {
                _failedLinkDownloads = value;
                NotifyOfPropertyChange(() => FailedLinkDownloads);
            }
        }

        /// <summary>
        /// Files not fetched again because an earlier run saved them and they are still there.
        /// </summary>
        public int FilesAlreadyInCache
        {
            get { return _filesAlreadyInCache; }
            private set
            {
                _filesAlreadyInCache = value;
                NotifyOfPropertyChange(() => FilesAlreadyInCache);
            }
        }

        /// <summary>
        /// Bytes fetched by every run of the project.
        /// </summary>
        public long TotalBytesDownloaded
        {
            get { return _totalBytesDownloaded; }
            private set
            {
                _totalBytesDownloaded = value;
                NotifyOfPropertyChange(() => TotalBytesDownloaded);
            }
        }

        /// <summary>
        /// Bytes fetched by this run.
        /// </summary>
        public long BytesDownloaded
        {
            get { return _bytesDownloaded; }
            private set
            {
                _bytesDownloaded = value;
                NotifyOfPropertyChange(() => BytesDownloaded);
            }
        }

        /// <summary>
        /// The site icon saved in the target folder (its address in preview mode), or null.
        /// </summary>
        public string FavouriteIcon
        {
            get { return _favouriteIcon; }
            private set
            {
                _favouriteIcon = value;
                NotifyOfPropertyChange(() => FavouriteIcon);
            }
        }

        /// <summary>
        /// Why the run could not go on, when it failed outright; null otherwise.
        /// </summary>
        public Exception RunError { get; private set; }

        /// <summary>
        /// Runs the whole crawl on the calling thread and returns when it is done or stopped. A
        /// spider runs once.
        /// </summary>
        public void Run()
        {
            // The check and the set happen under one lock, so two threads calling Run at the same
            // time cannot both start a crawl.
            lock (_notPaused)
            {
                if (_hasRun)
                {
                    throw new InvalidOperationException("A spider runs once; create a new one for the next run.");
                }
                _hasRun = true;
            }
            // Set before Crawl so that Pause, which needs IsRunning, takes effect from the first
            // link.
            IsRunning = true;
            try
            {
                Crawl();
            }
            catch (Exception ex)
            {
                RunError = ex;
                Log.ErrorMessage(string.Format("The run of project \"{0}\" failed.", _project.Name), ex);
                // Written before the finally block closes the project log, so the failure still
                // reaches it.
                WriteProjectLog("The run failed: {0}", ex.Message);
            }
            finally
            {
                // Closing the log here covers both a normal end and a failure, and Crawl never
                // closes it itself.
                if (_projectLog != null)
                {
                    _projectLog.Dispose();
                    _projectLog = null;
                }
                // Cleared because a pause requested during the last link leaves the loop without
                // waiting on the event, and IsPaused would otherwise stay true after the run.
                IsPaused = false;
                IsRunning = false;
                // Copied to a local first, so a handler removed between the null check and the
                // call cannot cause a null call.
                var handler = RunCompleted;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public void Pause()
        {
            lock (_notPaused)
            {
                // Ignored before Run starts, after it ends and once Stop was requested, so a pause
                // can never hold back a stop.
                if (IsRunning && !_stopRequested)
                {
                    // The link in hand finishes; the loop then blocks at its next WaitOne until
                    // Resume or Stop sets the event.
                    _notPaused.Reset();
                    IsPaused = true;
                }
            }
        }

        public void Resume()
        {
            lock (_notPaused)
            {
                // Setting an event that is already set changes nothing, so calling Resume while
                // not paused only clears IsPaused.
                _notPaused.Set();
                IsPaused = false;
            }
        }

        /// <summary>
        /// Ends the run after the link in hand; the project state stays Running, so the next run
        /// resumes.
        /// </summary>
        public void Stop()
        {
            lock (_notPaused)
            {
                // The event is set as well, so a paused loop wakes, sees the flag and leaves.
                _stopRequested = true;
                IsStopped = true;
                _notPaused.Set();
            }
        }

        private void Crawl()
        {
            // Does nothing when the folder already exists, so reruns of the same project reuse it.
            Directory.CreateDirectory(_project.TargetFolder);
            OpenProjectLog();
            var stateRepository = new ProjectStateRepository(_project.TargetFolder);
            // Null when no state is stored. Its TotalBytesDownloaded carries over so the total
            // spans every run, and a stored Running status means the last run did not end
            // normally.
            var previous = stateRepository.Load();
            TotalBytesDownloaded = previous != null ? previous.TotalBytesDownloaded : 0;
            WriteProjectLog(previous != null && previous.Status == ProjectStatus.Running
                ? "Resuming the run of \"{0}\" that did not complete." : "Run of \"{0}\" started.", _project.Name);
            _stopwatch = Stopwatch.StartNew();
            _fetcher = new HttpFetcher(_project);
            // Earlier runs' records are read from this repository; it is disposed at the end of
            // the block, after the final save.
            using (_links = new SessionLinkRepository(_project.TargetFolder))
            {
                // The builder gets the relative paths of files saved in earlier runs, together
                // with the reserved names.
                _paths = new LocalPathBuilder(_project.TargetFolder, _project.DownloaderOptions.FlatFolderStructure,
                    _links.LoadWithStatus(SessionLinkStatus.Success).Select(link => link.LocalRelativePath), _reservedNames);
                // Marks the project Running before the first fetch, so a crash or stop leaves it
                // recorded as unfinished.
                SaveProgress(stateRepository, ProjectStatus.Running);
                var current = StartLinks();
                // Level n+1 holds the new links found on level n's pages. The loop ends when a
                // level yields nothing new, when Stop is requested or when the download limit is
                // reached; for example, one start page linking to three new pages gives levels of
                // one and three links.
                for (var level = 1; current.Count > 0 && !_stopRequested && !_downloadLimitReached; level++)
                {
                    CurrentSessionLevel = level;
                    var next = new List<CrawlLink>();
                    // Links found in style sheets and scripts join the current level's list.
                    for (var i = 0; i < current.Count && !_downloadLimitReached; i++)
                    {
                        // Blocks here while paused; the stop flag is read right after, because
                        // Stop also sets the event to wake a paused run.
                        _notPaused.WaitOne();
                        if (_stopRequested)
                        {
                            break;
                        }
                        // The total can grow during the level, so progress such as 4 of 10 may
                        // later read 5 of 12.
                        CurrentProgressingComponent.Update(string.Format("Scanning level {0}", level), i + 1, current.Count);
                        try
                        {
                            Process(current[i], current, next);
                        }
                        catch (Exception ex)
                        {
                            // One link that breaks the crawler is recorded as failed; the run goes on.
                            Log.ErrorMessage(string.Format("The link \"{0}\" could not be processed.", current[i].Address), ex);
                            FailedLinkDownloads++;
                            // Recorded with the extension taken from the address, because nothing
                            // was fetched or saved.
                            Record(current[i], SessionLinkStatus.Failed, ex.Message, 0, current[i].Extension, null);
                        }
                        try
                        {
                            // Because the check is time-based, a level of fast links writes at
                            // most about once every two seconds.
                            if (DateTime.UtcNow - _lastSave > SaveInterval)
                            {
                                SaveProgress(stateRepository, ProjectStatus.Running);
                            }
                        }
                        catch (IOException ex)
                        {
                            // Another process reading the records; the next save retries.
                            Log.ErrorMessage("The run's progress could not be saved.", ex);
                        }
                    }
                    // The next level's list becomes current, and the level number increases by
                    // one.
                    current = next;
                }
                // Runs even after a stop, over whatever documents this run saved before it.
                TranslateSavedDocuments();
                // Idle only when the loop ended on its own or at the download limit; a stopped run
                // stays Running, so the next run logs that it is resuming.
                SaveProgress(stateRepository, _stopRequested ? ProjectStatus.Running : ProjectStatus.Idle);
            }
            CurrentProgressingComponent.Update(_stopRequested ? "Stopped" : "Completed", 0, 0);
            WriteProjectLog("Run {0}: {1} links processed, {2} pages scanned, {3} files saved, {4} already saved, {5} failed, {6} bytes.",
                _stopRequested ? "stopped" : "completed", LinksProcessed, TotalPagesScanned, Statistics.DownloadedFiles, FilesAlreadyInCache, FailedLinkDownloads, BytesDownloaded);
        }

        private List<CrawlLink> StartLinks()
        {
            var links = new List<CrawlLink>();
            foreach (var url in _project.Urls)
            {
                Uri uri;
                // A null address becomes empty and fails to parse. Only absolute http and https
                // addresses start the crawl, at level 1 with no referrer, and Enqueue drops
                // duplicate start addresses.
                if (Uri.TryCreate((url.Url ?? string.Empty).Trim(), UriKind.Absolute, out uri) && IsWebAddress(uri))
                {
                    Enqueue(uri, null, 1, false, links, true);
                }
                else
                {
                    WriteProjectLog("The start address \"{0}\" is not a web address.", url.Url);
                }
            }
            return links;
        }

        private void Process(CrawlLink link, List<CrawlLink> current, List<CrawlLink> next)
        {
            // Counted before any rule, so skipped, forbidden and failed links all count as
            // processed.
            LinksProcessed++;
            // The rules are given the number of pages scanned so far.
            var decision = RulesEngine.Evaluate(link, TotalPagesScanned);
            if (decision.IsSkipped)
            {
                CountSkip(decision.SkipReason);
                return;
            }
            // Robots.txt is checked only after the rules, so links the rules skip never cause a
            // robots.txt fetch.
            if (_project.DownloaderOptions.UseRobotsTxt && !IsAllowedByRobots(link.Uri))
            {
                Statistics.LinksNotAllowedByRobot++;
                WriteProjectLog("Not allowed by robots.txt: {0}", link.Address);
                return;
            }
            // A link that is neither scanned nor parsed only matters as a file: when an earlier
            // run saved it and the file still exists it is not fetched again, and in preview mode
            // it is recorded without being fetched.
            if (!decision.Scan && !decision.Parse)
            {
                if (KeepCached(link))
                {
                    return;
                }
                if (_project.PreviewMode)
                {
                    Record(link, SessionLinkStatus.Preview, null, 0, link.Extension, null);
                    KeepPreview();
                    return;
                }
            }
            var size = _project.DownloaderOptions.SizeRestriction;
            // Only files that are downloaded without being scanned pass the maximum size to the
            // fetcher; pages to scan are always fetched whole.
            var restricted = decision.Download && !decision.Scan;
            var result = _fetcher.Fetch(link.Uri, link.Referrer, restricted && size != null ? size.MaximumBytes : null);
            if (result.Error != null)
            {
                FailedLinkDownloads++;
                Record(link, SessionLinkStatus.Failed, result.Error, 0, link.Extension, null);
                return;
            }
            // A file over the maximum passed to the fetcher is aborted and counted in
            // FilesNotKeptByRestrictions, not as a failed download.
            if (result.TooLarge)
            {
                Abort(link, string.Format("Larger than the maximum size of {0} bytes.", size.MaximumBytes));
                return;
            }
            // Bytes are counted only after a successful fetch, both for this run and in the total
            // carried across runs.
            BytesDownloaded += result.Data.Length;
            TotalBytesDownloaded += result.Data.Length;
            var kind = GetContentKind(result, link.Extension);
            var scanned = false;
            // Only HTML pages, and feeds when Rss.Parse is on, are scanned and counted as pages;
            // the links they contain go one level deeper.
            if (decision.Scan && (kind == ContentKind.Html || (kind == ContentKind.Feed && _project.ParserOptions.Rss.Parse)))
            {
                scanned = true;
                TotalPagesScanned++;
                if (kind == ContentKind.Html)
                {
                    ScanPage(link, result, current, next);
                }
                else
                {
                    LinkParser.VisitRss(Decode(result), (url, embedded) => Found(result.ResponseUri, url, link.Address, link.Level + 1, embedded, next));
                }
            }
            else if (kind == ContentKind.Css && _project.ParserOptions.Css.Parse)
            {
                // Style sheet links stay on the current level and are appended to the list being
                // walked, so what a style sheet references is processed within the same level.
                LinkParser.VisitCss(Decode(result), (url, embedded) => Found(result.ResponseUri, url, link.Address, link.Level, embedded, current));
            }
            else if (kind == ContentKind.Javascript && _project.ParserOptions.Javascript.Parse)
            {
                // Addresses in a script are relative to the page that runs it.
                Uri page;
                var baseUri = Uri.TryCreate(link.Referrer ?? string.Empty, UriKind.Absolute, out page) ? page : result.ResponseUri;
                // The base address is also passed as the referrer of the links found in the
                // script.
                LinkParser.VisitJavascript(Decode(result), (url, embedded) => Found(baseUri, url, baseUri.AbsoluteUri, link.Level, embedded, current));
            }
            var extension = GetContentExtension(kind, result.ContentType, link.Extension);
            // A link meant for scanning that was not a scannable page is saved only when the
            // extension from its content or from its address matches the rules for its level; for
            // example, an address ending in .php that answers with an image type is checked under
            // both extensions.
            var save = decision.Download;
            if (decision.Scan && !scanned)
            {
                save = RulesEngine.MatchesExtension(extension, link.Level) || RulesEngine.MatchesExtension(link.Extension, link.Level);
            }
            if (!save)
            {
                // A scanned page that is not saved is recorded as Scanned with its size; an
                // unscanned file that is not saved gets no record at all.
                if (scanned)
                {
                    Record(link, SessionLinkStatus.Scanned, null, result.Data.Length, extension, null);
                }
                return;
            }
            // In preview mode nothing is written; a file an earlier run saved counts as already in
            // cache rather than as a preview.
            if (_project.PreviewMode)
            {
                if (!KeepCached(link))
                {
                    Record(link, SessionLinkStatus.Preview, scanned ? "Scanned" : null, result.Data.Length, extension, null);
                    KeepPreview();
                }
                return;
            }
            // Scanned pages are kept whatever their size or image dimensions; only other files
            // face the size and dimension checks.
            var reason = scanned ? null : CheckRestrictions(result, extension);
            if (reason != null)
            {
                Abort(link, reason);
                return;
            }
            Save(link, result, extension, kind, scanned);
        }

        private void ScanPage(CrawlLink link, FetchResult result, List<CrawlLink> current, List<CrawlLink> next)
        {
            var document = new HtmlDocument();
            document.LoadHtml(Decode(result));
            // A base element in the page overrides the address that answered as the base of
            // relative links.
            var baseUri = GetBaseUri(document, result.ResponseUri);
            // Links from the first callback go one level deeper; addresses from the second
            // callback stay on the current level, are appended to the list being walked and are
            // marked as frames.
            LinkParser.VisitHtml(document, _project.ParserOptions.Html, GetHtmlFilterScope(document, link.Level),
                (url, embedded) => Found(baseUri, url, link.Address, link.Level + 1, embedded, next),
                url => Found(baseUri, url, link.Address, link.Level, false, current, true));
            // Tried only on start pages and only until an icon is kept, so when one start page
            // yields no icon, the next start page tries again.
            if (link.IsStart && FavouriteIcon == null)
            {
                SaveFavouriteIcon(document, baseUri);
            }
        }

        /// <summary>
        /// The nodes the ProcessParsing HTML filters of this level select, or null (the whole
        /// page) when no filter applies. A filter whose XPath is not valid selects nothing.
        /// </summary>
        private IList<HtmlNode> GetHtmlFilterScope(HtmlDocument document, int level)
        {
            // The filters are those enabled for ProcessParsing whose level range contains the
            // page's level.
            var filters = _project.HtmlFilters.Where(filter => filter.EnabledFor == HtmlFilterTarget.ProcessParsing && filter.LevelRange.Contains(level)).ToList();
            if (filters.Count == 0)
            {
                return null;
            }
            // The nodes of every matching filter are added together, so nodes selected by two
            // filters appear twice.
            var scope = new List<HtmlNode>();
            foreach (var filter in filters)
            {
                try
                {
                    // SelectNodes returns null when nothing matches, which counts as an empty
                    // selection.
                    scope.AddRange(document.DocumentNode.SelectNodes(filter.XPath) ?? Enumerable.Empty<HtmlNode>());
                }
                catch (XPathException ex)
                {
                    WriteProjectLog("The HTML filter \"{0}\" is not a valid XPath: {1}", filter.XPath, ex.Message);
                }
            }
            return scope;
        }

        private string Found(Uri baseUri, string url, string referrer, int level, bool embedded, List<CrawlLink> list, bool isFrame = false)
        {
            // Resolve yields null for addresses that do not parse or are not http or https, so
            // those are dropped here.
            var uri = Resolve(baseUri, url);
            if (uri != null)
            {
                Enqueue(uri, referrer, level, embedded, list, false, isFrame);
            }
            // Translate passes the same callback shape to return local addresses; while crawling,
            // this one always returns null.
            return null;
        }

        private void Enqueue(Uri uri, string referrer, int level, bool embedded, List<CrawlLink> list, bool isStart, bool isFrame = false)
        {
            var link = new CrawlLink(uri, referrer, level, embedded) { IsStart = isStart, IsFrame = isFrame };
            // Duplicates are detected by the link's Address, and levels only grow during a run, so
            // an address found again keeps the lowest level it was first seen at.
            if (_seen.Add(link.Address))
            {
                list.Add(link);
            }
        }

        private void CountSkip(SkipReason reason)
        {
            // Skip reasons not listed here are not counted in the statistics.
            switch (reason)
            {
                case SkipReason.DomainRule:
                    Statistics.LinksIgnoredDomainRestrictions++;
                    break;
                case SkipReason.KeywordRule:
                    Statistics.LinksNotMatchingKeywordRule++;
                    break;
                case SkipReason.MaxLevels:
                    Statistics.PageNotScannedMaxLevelsReached++;
                    break;
                case SkipReason.MaxPages:
                    Statistics.PageNotScannedMaxPagesReached++;
                    break;
            }
        }

        /// <summary>
        /// Counts a saved, previewed or already saved file against the project's DownloadLimit.
        /// </summary>
        private void CountKept()
        {
            _filesKept++;
            // A DownloadLimit of 0 or less means no limit. With a limit of 5, the fifth kept file
            // sets the flag, and the loops stop before the next link.
            if (_project.DownloadLimit > 0 && _filesKept >= _project.DownloadLimit)
            {
                _downloadLimitReached = true;
                WriteProjectLog("The download limit of {0} files is reached.", _project.DownloadLimit);
            }
        }

        /// <summary>
        /// Counts the link as already saved when an earlier run saved it and the file is still there.
        /// </summary>
        private bool KeepCached(CrawlLink link)
        {
            var existing = _links.Find(link.Address);
            // Needs a successful earlier record and the file still on disk; a file deleted since
            // then is fetched again.
            if (existing == null || existing.Status != SessionLinkStatus.Success || !File.Exists(existing.LocalFullPath))
            {
                return false;
            }
            FilesAlreadyInCache++;
            CountKept();
            return true;
        }

        private void KeepPreview()
        {
            Statistics.DownloadedFiles++;
            CountKept();
        }

        private void Abort(CrawlLink link, string reason)
        {
            Statistics.FilesNotKeptByRestrictions++;
            // Aborted files are recorded with length 0 and no local path, because nothing was
            // written.
            Record(link, SessionLinkStatus.Aborted, reason, 0, link.Extension, null);
        }

        private void Save(CrawlLink link, FetchResult result, string extension, ContentKind kind, bool scanned)
        {
            var data = result.Data;
            var existing = _links.Find(link.Address);
            // An address saved by an earlier run is written to its old path again rather than
            // under a second name; any other address gets a new path from the builder.
            var relativePath = existing != null && existing.Status == SessionLinkStatus.Success && !string.IsNullOrEmpty(existing.LocalRelativePath)
                ? existing.LocalRelativePath
                : _paths.Next(link.Uri, extension);
            var fullPath = Path.Combine(_project.TargetFolder, relativePath);
            try
            {
                // Creates the subfolders that a nested path needs; this does nothing when they
                // already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllBytes(fullPath, data);
            }
            catch (Exception ex)
            {
                // Only IO and access errors turn into a failed record here; any other exception
                // goes to the crawl loop's per-link catch.
                if (!(ex is IOException) && !(ex is UnauthorizedAccessException))
                {
                    throw;
                }
                FailedLinkDownloads++;
                Record(link, SessionLinkStatus.Failed, ex.Message, 0, extension, null);
                return;
            }
            // The recorded extension is taken from the path actually written, which can differ
            // from the content's extension when the path was reused or chosen by the builder.
            var record = Record(link, SessionLinkStatus.Success, scanned ? "Scanned" : null, data.Length, Path.GetExtension(relativePath), relativePath);
            Statistics.DownloadedFiles++;
            CountKept();
            // Only pages, style sheets, scripts and feeds are kept for link translation; Other
            // files are never rewritten.
            if (kind != ContentKind.Other)
            {
                // Kept with the address that answered, which the page's links are relative to.
                _savedDocuments.Add(Tuple.Create(record, kind, result.ResponseUri));
            }
        }

        private SessionLink Record(CrawlLink link, SessionLinkStatus status, string statusText, long length, string extension, string relativePath)
        {
            // LocalFullPath is made absolute with Path.GetFullPath, so a relative target folder is
            // resolved against the current directory when the link is recorded.
            var record = new SessionLink
            {
                RequestUri = link.Address,
                Referrer = link.Referrer,
                Level = link.Level,
                Extension = extension,
                Length = length,
                Status = status,
                StatusText = statusText,
                LocalRelativePath = relativePath,
                LocalFullPath = relativePath == null ? null : Path.GetFullPath(Path.Combine(_project.TargetFolder, relativePath))
            };
            _links.AddOrUpdate(record);
            WriteProjectLog("{0} {1}{2}{3}", status, link.Address, relativePath == null ? string.Empty : " -> " + relativePath, statusText == null ? string.Empty : ": " + statusText);
            return record;
        }

        /// <summary>
        /// The reason a fetched file is not kept under the size or image dimension restriction,
        /// or null. Images are measured by the sniffer for their type, when there is one.
        /// </summary>
        private string CheckRestrictions(FetchResult result, string extension)
        {
            var size = _project.DownloaderOptions.SizeRestriction;
            var length = result.Data.Length;
            // With a minimum of 1024 bytes, a 900-byte file gets the "Smaller than" reason. The
            // maximum is checked again here because the fetcher's limit only applies to files that
            // are not scanned.
            if (size != null && length < size.MinimumBytes)
            {
                return string.Format("Smaller than the minimum size of {0} bytes ({1} bytes).", size.MinimumBytes, length);
            }
            if (size != null && length > size.MaximumBytes)
            {
                return string.Format("Larger than the maximum size of {0} bytes ({1} bytes).", size.MaximumBytes, length);
            }
            var dimensions = _project.DownloaderOptions.ImageDimensionRestriction;
            // The sniffer is looked up by the response's content type first, then by the type the
            // extension maps to; with none, the dimension restriction is not applied.
            var sniffer = PluginFactory.Instance.GetSniffer(result.ContentType)
                ?? PluginFactory.Instance.GetSniffer(MimeHelper.GetInstance().GetMimeTypeFromExtension(extension));
            int width, height;
            // Any single side outside its range rejects the file: with a minimum width of 100, an
            // 80x300 image is rejected.
            if (dimensions != null && sniffer != null && sniffer.TryGetDimensions(result.Data, out width, out height)
                && (width < dimensions.MinimumWidth || height < dimensions.MinimumHeight || width > dimensions.MaximumWidth || height > dimensions.MaximumHeight))
            {
                // Dump's lines are joined with commas so the reason fits on one log line.
                return string.Format("The image of {0}x{1} pixels is outside the dimension restriction ({2}).", width, height, dimensions.Dump().Replace("\n", ", "));
            }
            return null;
        }

        private bool IsAllowedByRobots(Uri uri)
        {
            // The scheme, host and port, the port only when it is not the default, so robots.txt
            // is shared by every path on that site.
            var site = uri.GetLeftPart(UriPartial.Authority);
            RobotsTxt robots;
            if (!_robots.TryGetValue(site, out robots))
            {
                // Fetched with no referrer and capped at 512 KiB.
                var result = _fetcher.Fetch(new Uri(site + "/robots.txt"), null, 512 * 1024);
                // A failed fetch stores null, which allows every address on that site for the rest
                // of the run.
                robots = result.Error == null && result.Data != null ? new RobotsTxt(Decode(result), _project.UserAgent) : null;
                _robots[site] = robots;
            }
            return robots == null || robots.IsAllowed(uri);
        }

        /// <summary>
        /// Saves the icon the first start page names (or the site's /favicon.ico) as
        /// favicon.ico in the target folder; in preview mode only its address is kept.
        /// </summary>
        private void SaveFavouriteIcon(HtmlDocument document, Uri baseUri)
        {
            // The translate call makes the rel test ignore case, so "icon", "Shortcut Icon" and
            // "ICON" all match; the first such link that has an href is used.
            var icon = document.DocumentNode.SelectSingleNode("//link[contains(translate(@rel, 'ICON', 'icon'), 'icon')][@href]");
            // Falls back to /favicon.ico at the site root when there is no such link or its href
            // does not resolve to a web address.
            var iconUri = (icon != null ? Resolve(baseUri, HtmlEntity.DeEntitize(icon.GetAttributeValue("href", string.Empty))) : null)
                ?? new Uri(baseUri, "/" + FavouriteIconFileName);
            // When robots.txt forbids the icon, nothing is kept and FavouriteIcon stays null.
            if (_project.DownloaderOptions.UseRobotsTxt && !IsAllowedByRobots(iconUri))
            {
                return;
            }
            if (_project.PreviewMode)
            {
                FavouriteIcon = iconUri.AbsoluteUri;
                return;
            }
            // The start page is sent as the referrer and the fetch is capped at 1 MiB.
            var result = _fetcher.Fetch(iconUri, baseUri.AbsoluteUri, 1024 * 1024);
            // A failed or empty answer leaves FavouriteIcon null, so a later start page can try
            // again.
            if (result.Error == null && result.Data != null && result.Data.Length > 0)
            {
                var path = Path.Combine(_project.TargetFolder, FavouriteIconFileName);
                try
                {
                    File.WriteAllBytes(path, result.Data);
                    FavouriteIcon = path;
                }
                catch (IOException ex)
                {
                    Log.ErrorMessage("The site icon could not be saved.", ex);
                }
            }
        }

        /// <summary>
        /// Mirror and offline-browse projects: in the documents this run saved, the links to saved
        /// files become relative local paths (HTML with Html.Translate, style sheets, scripts and
        /// feeds with their own Translate), and Html.RemoveFrames and Html.RemoveJavascript strip
        /// frames and scripts from saved pages. The files are read and written byte for byte
        /// (Latin-1), so their own encoding is kept.
        /// </summary>
        private void TranslateSavedDocuments()
        {
            // Only projects whose rules save the site have their documents rewritten; otherwise
            // the saved files are left exactly as fetched.
            if (!RulesEngine.SavesSite)
            {
                return;
            }
            for (var i = 0; i < _savedDocuments.Count; i++)
            {
                CurrentProgressingComponent.Update("Translating links", i + 1, _savedDocuments.Count);
                var record = _savedDocuments[i].Item1;
                try
                {
                    var text = File.ReadAllText(record.LocalFullPath, Latin1);
                    var translated = Translate(record, _savedDocuments[i].Item2, _savedDocuments[i].Item3, text);
                    // A file is written back only when the translation changed it.
                    if (translated != text)
                    {
                        File.WriteAllText(record.LocalFullPath, translated, Latin1);
                    }
                }
                catch (IOException ex)
                {
                    Log.ErrorMessage(string.Format("The saved file \"{0}\" could not be translated.", record.LocalFullPath), ex);
                }
            }
        }

        private string Translate(SessionLink record, ContentKind kind, Uri documentUri, string text)
        {
            var options = _project.TranslatorOptions;
            // Other documents resolve their links against their own answering address and are
            // rewritten relative to their own saved file.
            Func<string, bool, string> map = (url, embedded) => GetLocalAddress(documentUri, url, record.LocalFullPath);
            switch (kind)
            {
                case ContentKind.Html:
                    var document = new HtmlDocument();
                    document.LoadHtml(text);
                    if (options.Html.RemoveFrames)
                    {
                        // Frameset, frame and iframe elements are removed together with everything
                        // inside them.
                        Remove(document, "//frameset|//frame|//iframe");
                    }
                    if (options.Html.RemoveJavascript)
                    {
                        Remove(document, "//script");
                        // Event handler attributes, whose names start with "on", and attributes
                        // whose value starts with "javascript:" are removed from every element;
                        // the lists are copied first because removing changes the collections
                        // being walked.
                        foreach (var node in document.DocumentNode.Descendants().Where(node => node.NodeType == HtmlNodeType.Element).ToList())
                        {
                            foreach (var attribute in node.Attributes.Where(a => a.Name.StartsWith("on") || a.Value.TrimStart().StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)).ToList())
                            {
                                attribute.Remove();
                            }
                        }
                    }
                    if (options.Html.Translate)
                    {
                        // The base address is read before the base element is removed, because the
                        // rewritten links are local relative paths that a base element would send
                        // elsewhere.
                        var baseUri = GetBaseUri(document, documentUri);
                        Remove(document, "//base");
                        // Links inside embedded style and script blocks are rewritten too; the
                        // callback returns each link's local address.
                        LinkParser.VisitHtml(document, new HtmlParserOptions { ParseEmbeddedCss = true, ParseEmbeddedJavascript = true }, null,
                            (url, embedded) => GetLocalAddress(baseUri, url, record.LocalFullPath));
                    }
                    // The original string is returned when nothing changed, so the caller's
                    // comparison skips the write.
                    return document.DocumentNode.OuterHtml == text ? text : document.DocumentNode.OuterHtml;
                case ContentKind.Css:
                    return options.Css.Translate ? LinkParser.VisitCss(text, map) : text;
                case ContentKind.Javascript:
                    // A script's addresses are relative to the page that runs it.
                    var page = record.Referrer == null ? null : _links.Find(record.Referrer);
                    // A script's links are rewritten relative to the page that loaded it when that
                    // page was saved; otherwise relative to the script's own address and file.
                    return !options.Javascript.Translate ? text : page != null && page.LocalFullPath != null
                        ? LinkParser.VisitJavascript(text, (url, embedded) => GetLocalAddress(new Uri(page.RequestUri), url, page.LocalFullPath))
                        : LinkParser.VisitJavascript(text, map);
                case ContentKind.Feed:
                    return options.Rss.Translate ? LinkParser.VisitRss(text, map) : text;
            }
            return text;
        }

        private static void Remove(HtmlDocument document, string xPath)
        {
            foreach (var node in (IEnumerable<HtmlNode>)document.DocumentNode.SelectNodes(xPath) ?? new HtmlNode[0])
            {
                node.Remove();
            }
        }

        /// <summary>
        /// The path of the saved copy of the address, relative to the folder of the file that
        /// links to it, with the link's #fragment; the absolute web address when the address was
        /// not saved, so the link still opens from the offline copy; null when it is no web address.
        /// </summary>
        private string GetLocalAddress(Uri baseUri, string url, string fromFile)
        {
            var uri = Resolve(baseUri, url);
            if (uri == null)
            {
                return null;
            }
            // The saved record is looked up by the address up to its query, without the #fragment.
            var target = _links.Find(uri.GetLeftPart(UriPartial.Query));
            if (target == null || target.Status != SessionLinkStatus.Success || string.IsNullOrEmpty(target.LocalFullPath))
            {
                // An address that this or an earlier run did not save stays absolute.
                return uri.AbsoluteUri;
            }
            // Folder names are compared ignoring case where the separator is a backslash.
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var from = Path.GetDirectoryName(fromFile).Split(Path.DirectorySeparatorChar);
            var to = target.LocalFullPath.Split(Path.DirectorySeparatorChar);
            var common = 0;
            // Counts the leading folders both paths share; to.Length - 1 keeps the target's file
            // name out of the comparison.
            while (common < from.Length && common < to.Length - 1 && string.Equals(from[common], to[common], comparison))
            {
                common++;
            }
            // For example, from a file in C:\t\a to C:\t\img\x.png: from is [C:, t, a], to is [C:,
            // t, img, x.png], common is 2, giving "../img/x.png"; each part is URL-escaped.
            var parts = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common).Select(Uri.EscapeDataString));
            return string.Join("/", parts) + uri.Fragment;
        }

        private static Uri GetBaseUri(HtmlDocument document, Uri documentUri)
        {
            var baseNode = document.DocumentNode.SelectSingleNode("//base[@href]");
            // The href is de-entitized and resolved against the document's address; a base that is
            // not an http or https address is ignored.
            var baseUri = baseNode == null ? null : Resolve(documentUri, HtmlEntity.DeEntitize(baseNode.GetAttributeValue("href", string.Empty)));
            return baseUri ?? documentUri;
        }

        private static Uri Resolve(Uri baseUri, string url)
        {
            Uri uri;
            // An absolute url ignores the base; anything that does not parse, or is not http or
            // https (mailto:, javascript:), gives null.
            return Uri.TryCreate(baseUri, url, out uri) && IsWebAddress(uri) ? uri : null;
        }

        private static bool IsWebAddress(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        private static ContentKind GetContentKind(FetchResult result, string extension)
        {
            var mimeType = MimeHelper.NormalizeMimeType(result.ContentType);
            // A missing type, the default type or text/plain says nothing useful, so the type is
            // taken from the extension instead.
            if (mimeType == null || mimeType == MimeHelper.DefaultMimeType || mimeType == "text/plain")
            {
                mimeType = MimeHelper.GetInstance().GetMimeTypeFromExtension(extension);
            }
            switch (mimeType)
            {
                case "text/html":
                case "application/xhtml+xml":
                    return ContentKind.Html;
                case "text/css":
                    return ContentKind.Css;
                case "application/rss+xml":
                case "application/atom+xml":
                    return ContentKind.Feed;
                case "text/xml":
                case "application/xml":
                    // Generic XML is a feed only when its first 1 KiB, read as Latin-1, contains
                    // an rss, feed or rdf:RDF tag.
                    var head = Latin1.GetString(result.Data, 0, Math.Min(result.Data.Length, 1024));
                    return Regex.IsMatch(head, "<(rss|feed|rdf:RDF)\\b") ? ContentKind.Feed : ContentKind.Other;
            }
            // For example, application/javascript and text/ecmascript both count as scripts.
            return mimeType.Contains("javascript") || mimeType.Contains("ecmascript") ? ContentKind.Javascript : ContentKind.Other;
        }

        /// <summary>
        /// ".html" for pages; otherwise the address's extension when it names the content's type,
        /// else the type's usual extension, else the address's extension.
        /// </summary>
        private static string GetContentExtension(ContentKind kind, string contentType, string extension)
        {
            if (kind == ContentKind.Html)
            {
                return ".html";
            }
            var mimeType = MimeHelper.NormalizeMimeType(contentType);
            // With no usable content type the address's extension is kept; for example, an address
            // ending in .css served as text/css keeps .css when that extension maps to that type.
            if (mimeType == null || extension.Length > 0 && MimeHelper.GetInstance().GetMimeTypeFromExtension(extension) == mimeType)
            {
                return extension;
            }
            return MimeHelper.GetInstance().GetExtensionFromMimeType(mimeType) ?? extension;
        }

        private static string Decode(FetchResult result)
        {
            // Only the charset in the Content-Type header is read; a charset declared inside the
            // document is not looked at.
            var charset = Regex.Match(result.ContentType ?? string.Empty, "charset=[\"']?([\\w.:-]+)", RegexOptions.IgnoreCase);
            var encoding = Encoding.UTF8;
            try
            {
                if (charset.Success)
                {
                    // An unknown charset name throws ArgumentException, which leaves UTF-8 in
                    // place.
                    encoding = Encoding.GetEncoding(charset.Groups[1].Value);
                }
            }
            catch (ArgumentException)
            {
            }
            return encoding.GetString(result.Data);
        }

        private void SaveProgress(ProjectStateRepository repository, ProjectStatus status)
        {
            // The link records are saved before the state, and FilesDownloaded adds the files
            // found already saved to those saved now.
            _links.Save();
            repository.Save(new ProjectState
            {
                LinksProcessed = LinksProcessed,
                DocumentsScanned = TotalPagesScanned,
                FilesDownloaded = Statistics.DownloadedFiles + FilesAlreadyInCache,
                Status = status,
                BytesDownloaded = BytesDownloaded,
                TotalBytesDownloaded = TotalBytesDownloaded,
                ElapsedTicks = _stopwatch.Elapsed.Ticks
            });
            _lastSave = DateTime.UtcNow;
        }

        /// <summary>
        /// The project's own log, "&lt;safe project name&gt;.log" beside the main log.
        /// </summary>
        private void OpenProjectLog()
        {
            // A missing project name becomes "project", and the name is passed through
            // FileUtils.ToSafePath to make it a file name.
            var path = Path.Combine(Garsalix.Utils.Log.SettingsDirectory, FileUtils.ToSafePath(_project.Name ?? "project") + ".log");
            try
            {
                // Opened for appending and shared for reading and writing, so the log can be read
                // while the run goes on; AutoFlush writes each line out as it is written.
                _projectLog = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            }
            catch (Exception ex)
            {
                // A log that cannot be opened does not stop the run: _projectLog stays null and
                // WriteProjectLog then writes nothing.
                if (!(ex is IOException) && !(ex is UnauthorizedAccessException))
                {
                    throw;
                }
                Log.ErrorMessage(string.Format("The project log \"{0}\" could not be opened.", path), ex);
            }
        }

        private void WriteProjectLog(string format, params object[] args)
        {
            if (_projectLog != null)
            {
                // Each line starts with the local date and time, then the formatted message.
                _projectLog.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, string.Format(format, args));
            }
        }
    }
}
