using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NCollectorStudio.Repository.Core;

namespace NCollectorStudio.Repository
{
    /// <summary>
    /// The links of a project's runs, kept in a plain XML file in the project's target folder.
    /// Changes are written when the repository is saved or disposed.
    /// </summary>
    public class SessionLinkRepository : IDisposable
    {
        /// <summary>
        /// The name of the file in the target folder.
        /// </summary>
        public const string FileName = "session-links.xml";

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<SessionLink>));
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly ProjectRepositoryMode _mode;
        private readonly List<SessionLink> _links;
        private readonly Dictionary<string, SessionLink> _byUri = new Dictionary<string, SessionLink>(StringComparer.Ordinal);
        private bool _changed;

        public SessionLinkRepository(string targetFolder)
            : this(targetFolder, ProjectRepositoryMode.ReadWrite)
        {
        }

        public SessionLinkRepository(string targetFolder, ProjectRepositoryMode mode)
        {
            _mode = mode;
            _path = Path.Combine(targetFolder, FileName);
            _links = new List<SessionLink>();
            if (File.Exists(_path))
            {
                using (var stream = File.OpenRead(_path))
                {
                    _links = (List<SessionLink>)_serializer.Deserialize(stream);
                }
            }
            foreach (var link in _links)
            {
                _byUri[link.RequestUri] = link;
            }
        }

        public IList<SessionLink> LoadWithStatus(SessionLinkStatus status, string searchPhrase = null)
        {
            return Select(link => link.Status == status, searchPhrase);
        }

        public IList<SessionLink> LoadAll(string searchPhrase = null)
        {
            return Select(link => true, searchPhrase);
        }

        public IList<SessionLink> LoadForLevel(int level)
        {
            return Select(link => link.Level == level, null);
        }

        /// <summary>
        /// The link with that address, or null.
        /// </summary>
        public SessionLink Find(string requestUri)
        {
            lock (_lock)
            {
                SessionLink link;
                return _byUri.TryGetValue(requestUri, out link) ? link : null;
            }
        }

        /// <summary>
        /// Adds the link, or replaces the one with the same address.
        /// </summary>
        public void AddOrUpdate(SessionLink link)
        {
            lock (_lock)
            {
                SessionLink existing;
                if (_byUri.TryGetValue(link.RequestUri, out existing))
                {
                    _links[_links.IndexOf(existing)] = link;
                }
                else
                {
                    _links.Add(link);
                }
                _byUri[link.RequestUri] = link;
                _changed = true;
            }
        }

        /// <summary>
        /// Writes the links to the file. ReadOnly repositories write nothing.
        /// </summary>
        public void Save()
        {
            lock (_lock)
            {
                if (_mode == ProjectRepositoryMode.ReadOnly || !_changed)
                {
                    return;
                }
                XmlFile.Save(_serializer, _links, _path);
                _changed = false;
            }
        }

        public void Dispose()
        {
            Save();
        }

        /// <summary>
        /// The search phrase, when given, must occur in the address, ignoring case.
        /// </summary>
        private IList<SessionLink> Select(Func<SessionLink, bool> predicate, string searchPhrase)
        {
            lock (_lock)
            {
                return _links.Where(predicate)
                    .Where(link => string.IsNullOrEmpty(searchPhrase) || (link.RequestUri ?? string.Empty).IndexOf(searchPhrase, StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToList();
            }
        }
    }
}
