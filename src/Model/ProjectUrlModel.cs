/*
 * One start URL of a project, with its authentication mode and its credentials or cookie string.
 * Url, AuthenticationMode and IsSelected raise change notifications. Username, Password and
 * CookieString are plain properties, so bindings are not told when they change.
 */
using Garsalix.Net.NCollector.Core;
using Caliburn.Micro;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Model
{
    public class ProjectUrlModel : PropertyChangedBase
    {
        /// <summary>
        /// Writes the field directly, so no notification is raised during construction.
        /// </summary>
        public ProjectUrlModel(string url)
        {
            _url = url;
        }
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                NotifyOfPropertyChange(() => Url);
            }
        }

        private AuthenticationType _authenticationMode;
        public AuthenticationType AuthenticationMode
        {
            get { return _authenticationMode; }
            set
            {
                _authenticationMode = value;
                NotifyOfPropertyChange(() => AuthenticationMode);
            }
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string CookieString { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
    }
}
