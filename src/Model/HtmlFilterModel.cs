/*
 * Bindable view model for an HTML filter that uses an XPath and is scoped either to all levels or
 * to a LevelExpression. LevelExpression and AllLevels stay in step: a non-empty expression clears
 * AllLevels, setting AllLevels to true empties the expression, and IsLevelEnabled is always the
 * inverse of AllLevels.
 */
using System;
using Caliburn.Micro;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Model
{
	public class HtmlFilterModel : PropertyChangedBase, IEquatable<HtmlFilterModel>
	{
	    private string _levelExpression;
	    private string _xPath;
	    private HtmlFilterTarget _enabledFor;
	    /// <summary>
	    /// Starts true, so a new filter applies to all levels and IsLevelEnabled stays false until
	    /// an expression is set.
	    /// </summary>
	    private bool _allLevels = true;
	    private bool _isSelected;

	    public bool IsLevelEnabled {
	        get { return (!_allLevels); }
	    }

	    public string XPath {
            get { return _xPath; }
            set {
                _xPath = value;
                NotifyOfPropertyChange(() => XPath);
            }
        }

		public HtmlFilterTarget EnabledFor {
            get { return _enabledFor; }
            set {
                _enabledFor = value;
                NotifyOfPropertyChange(() => EnabledFor);
            }
        }

        public string LevelExpression {
            get { return _levelExpression; }
            set {
                _levelExpression = value;
                NotifyOfPropertyChange(() => LevelExpression);
                // Null or empty sets AllLevels true, which rewrites the field to string.Empty; a
                // value such as "2" sets AllLevels false.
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
                    // Writes the field directly because the setter would set AllLevels again and
                    // recurse.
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
	    /// Dereferences other, so it must not be null; XPath and EnabledFor must match exactly, and
	    /// LevelExpression only ignoring case.
	    /// </summary>
	    public bool Equals(HtmlFilterModel other) {
	        if (other.XPath == XPath && other.EnabledFor == EnabledFor) {
                if (other.LevelExpression == LevelExpression || string.Equals(other.LevelExpression, LevelExpression, StringComparison.OrdinalIgnoreCase)) {
                    return true;
	            }
	        }
	        return false;
	    }
	}
}
