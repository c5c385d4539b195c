/*
 * Bindable view model for a keyword filter that includes or excludes by Keyword, with URL mode and
 * fragment settings, scoped to all levels or to a LevelExpression. LevelExpression and AllLevels
 * stay in step the same way: a non-empty expression clears AllLevels, and AllLevels true empties
 * the expression. IDataErrorInfo validation checks that Keyword compiles as a regular expression,
 * and Error joins the messages cached by earlier indexer lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Model
{
    public class KeywordFilterModel : PropertyChangedBase, IEquatable<KeywordFilterModel>, IDataErrorInfo {
        public KeywordFilterModel() { }

        /// <summary>
        /// Holds the last validation message for each column name queried through the indexer, or
        /// an empty string when that column passed.
        /// </summary>
        private readonly Dictionary<string, string> _errorMessages = new Dictionary<string, string>();
        private bool _allLevels = true;
        
        private IncludeExclude _type;
	    private UrlMode _urlFilterType;
	    private UrlFragment _urlFragmentType;
	    private string _levelExpression;
	    private string _keyword;
	    private bool _isSelected;


        public bool IsLevelEnabled {
            get { return (!_allLevels); }
        }

        public string Keyword {
            get { return _keyword; }
            set {
                _keyword = value;
                NotifyOfPropertyChange(() => Keyword);
            }
        }

        public IncludeExclude Type {
            get { return _type; }
            set {
                _type = value;
                NotifyOfPropertyChange(() => Type);
            }
        }

		public UrlMode UrlFilterType {
            get { return _urlFilterType; }
            set {
                _urlFilterType = value;
                NotifyOfPropertyChange(() => UrlFilterType);
            }
        }

        public UrlFragment UrlFragmentType {
            get { return _urlFragmentType; }
            set {
                _urlFragmentType = value;
                NotifyOfPropertyChange(() => UrlFragmentType);
            }
        }

        public string LevelExpression {
            get { return _levelExpression; }
            set {
                _levelExpression = value;
                NotifyOfPropertyChange(() => LevelExpression);
				// Null or empty turns AllLevels on, which in turn writes string.Empty back to the
				// field.
				AllLevels = string.IsNullOrEmpty(_levelExpression);
            }
        }

        public bool AllLevels {
            get { return _allLevels; }
            set {
                _allLevels = value;
                NotifyOfPropertyChange(() => AllLevels);
                NotifyOfPropertyChange(() => IsLevelEnabled);

                if (_allLevels) {
                    // Writes the field, not the property, so the LevelExpression setter is not
                    // re-entered.
                    _levelExpression = string.Empty;
                    NotifyOfPropertyChange(() => LevelExpression);
                }
            }
        }

	    public bool IsSelected {
	        get { return _isSelected; }
	        set {
	            _isSelected = value;
	            NotifyOfPropertyChange(() => IsSelected);
            }
	    }

	    /// <summary>
	    /// other must not be null; Keyword, Type and both URL settings must match exactly, and
	    /// LevelExpression only ignoring case.
	    /// </summary>
	    public bool Equals(KeywordFilterModel other) {
            if (other.Keyword == Keyword && other.Type == Type && other.UrlFilterType == UrlFilterType && other.UrlFragmentType == UrlFragmentType) {
                if (other.LevelExpression == LevelExpression || string.Equals(other.LevelExpression, LevelExpression, StringComparison.OrdinalIgnoreCase)) {
                    return true;
	            }
	        }
	        return false;
	    }

        /// <summary>
        /// Only the Keyword column is checked, and only when it is non-empty. For Keyword "a(" the
        /// Regex constructor throws ArgumentException, and its message is returned and stored.
        /// Every other column returns and stores an empty string.
        /// </summary>
        public string this[string columnName] {
            get {
                string errorMessage = string.Empty;
                if (columnName.Equals("Keyword", StringComparison.Ordinal) && !string.IsNullOrEmpty(Keyword))
                {
                    try {
                        new System.Text.RegularExpressions.Regex(Keyword);
                    }
                    catch (ArgumentException ex) {
                        errorMessage = ex.Message;
                    }
                    
                }
                if (!string.IsNullOrEmpty(errorMessage)) {
                    _errorMessages[columnName] = errorMessage;
                }
                else
                {
                    _errorMessages[columnName] = string.Empty;
                }
                return errorMessage;
            }
        }

        public string Error {
            // Joins the stored messages with no separator, so it reflects only columns already
            // queried and keeps an old error until that column is queried again.
            get { return string.Join("", _errorMessages.Values.ToArray()); }
        }
    }
}
