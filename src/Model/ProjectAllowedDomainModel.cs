/*
 * Holds one include or exclude rule for a project's allowed domains as a bindable item: a URI
 * expression, an optional level expression and an embedded flag. Each setter also raises
 * notification for the derived Display text. LevelExpression and AllLevels are kept consistent: an
 * empty expression turns AllLevels on, and turning AllLevels on empties the expression. A shared
 * static comparer gives value equality over the five rule fields, so it can be used with Distinct,
 * dictionaries or hash sets.
 */
using System;
using System.Collections.Generic;
using Garsalix.Net.NCollector.Core;
using Caliburn.Micro;
using NCollectorStudio.ProjectSchema.v01;


namespace NCollector.Model
{
    public class ProjectAllowedDomainModel : PropertyChangedBase
    {

        private IncludeExclude _includeExclude;
        public IncludeExclude IncludeExclude
        {
            get { return _includeExclude; }
            set
            {
                _includeExclude = value;
                NotifyOfPropertyChange(() => IncludeExclude);
                NotifyOfPropertyChange(() => Display);
            }
        }

        private string _uriExpression;
        public string UriExpression
        {
            get { return _uriExpression; }
            set
            {
                _uriExpression = value;
                NotifyOfPropertyChange(() => UriExpression);
                NotifyOfPropertyChange(() => Display);
            }
        }

        private string _levelExpression;
        /// <summary>
        /// The inverse of AllLevels; the AllLevels setter raises its notification.
        /// </summary>
        public bool IsLevelEnabled
        {
            get { return !_allLevels; }
        }
        public string LevelExpression
        {
            get { return _levelExpression; }
            // Derives AllLevels from the new text. Setting "3" turns AllLevels off. Setting null
            // or "" turns it on, and the AllLevels setter then stores string.Empty, so a null
            // expression is never kept.
            set
            {
                _levelExpression = value;
                NotifyOfPropertyChange(() => LevelExpression);
                AllLevels = string.IsNullOrEmpty(_levelExpression);
                NotifyOfPropertyChange(() => Display);
            }
        }

        private bool _enabledForEmbedded;
        public bool EnabledForEmbedded
        {
            get { return _enabledForEmbedded; }
            set
            {
                _enabledForEmbedded = value;
                NotifyOfPropertyChange(() => EnabledForEmbedded);
                NotifyOfPropertyChange(() => Display);
            }
        }


        /// <summary>
        /// Built from the current fields, e.g. Include, "example.com", level "2" and embedded on
        /// gives "Include example.com, level 2, enabledForEmbedded". The level and embedded parts
        /// are omitted when empty or off.
        /// </summary>
        public string Display
        {
            get
            {
                var display = new System.Text.StringBuilder();
                display.Append(IncludeExclude.ToString());
                display.Append(" ");
                display.Append(UriExpression);
                if (!string.IsNullOrEmpty(LevelExpression))
                {
                    display.Append(", level " + LevelExpression);
                }
                if (EnabledForEmbedded)
                {
                    display.Append(", enabledForEmbedded");
                }
                return display.ToString();
            }
        }
        /// <summary>
        /// Assigns through the property so the notifications for IncludeExclude and Display are
        /// raised.
        /// </summary>
        public ProjectAllowedDomainModel()
        {
            IncludeExclude = IncludeExclude.Include;
        }

        /// <summary>
        /// Starts true, matching an empty level expression. Setting it false leaves the current
        /// expression unchanged.
        /// </summary>
        private bool _allLevels = true;
        public bool AllLevels
        {
            get { return _allLevels; }
            set
            {
                _allLevels = value;
                NotifyOfPropertyChange(() => AllLevels);
                NotifyOfPropertyChange(() => IsLevelEnabled);
                if (_allLevels)
                {
                    _levelExpression = string.Empty;
                    NotifyOfPropertyChange(() => LevelExpression);
                }
                NotifyOfPropertyChange(() => Display);
            }
        }

        /// <summary>
        /// UI selection state only; it is not part of Display or of equality.
        /// </summary>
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

        private static readonly IEqualityComparer<ProjectAllowedDomainModel> _projectAllowedDomainModelComparerInstance = new ProjectAllowedDomainModelEqualityComparer();

        public static IEqualityComparer<ProjectAllowedDomainModel> ProjectAllowedDomainModelComparer
        {
            get { return _projectAllowedDomainModelComparerInstance; }
        }

        /// <summary>
        /// Compares the backing fields directly, with ordinal string equality. The GetType check
        /// means an instance of a derived type never equals a base instance.
        /// </summary>
        private sealed class ProjectAllowedDomainModelEqualityComparer : IEqualityComparer<ProjectAllowedDomainModel>
        {
            public bool Equals(ProjectAllowedDomainModel x, ProjectAllowedDomainModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x._includeExclude == y._includeExclude && string.Equals(x._uriExpression, y._uriExpression) && string.Equals(x._levelExpression, y._levelExpression) && x._allLevels.Equals(y._allLevels) && x._enabledForEmbedded.Equals(y._enabledForEmbedded);
            }

            /// <summary>
            /// Hashes the same five fields that Equals compares, so equal rules always hash the
            /// same. Each step multiplies by 397, and unchecked lets the result wrap on overflow
            /// instead of throwing.
            /// </summary>
            public int GetHashCode(ProjectAllowedDomainModel obj)
            {
                unchecked
                {
                    int hashCode = (int)obj._includeExclude;
                    hashCode = (hashCode * 397) ^ (obj._uriExpression != null ? obj._uriExpression.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (obj._levelExpression != null ? obj._levelExpression.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ obj._allLevels.GetHashCode();
                    hashCode = (hashCode * 397) ^ obj._enabledForEmbedded.GetHashCode();
                    return hashCode;
                }
            }
        }
    }
}
