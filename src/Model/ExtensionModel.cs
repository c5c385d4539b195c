using System;
using Caliburn.Micro;

namespace NCollector.Model
{
    /// <summary>
    /// One file extension to save (with its leading dot, for instance ".jpg"), on every level or
    /// on the levels of its level expression.
    /// </summary>
    public class ExtensionModel : PropertyChangedBase, IEquatable<ExtensionModel>
    {
        private string _name;
        private string _levelExpression = string.Empty;
        private bool _allLevels = true;
        private bool _isSelected;

        /// <summary>
        /// The level expression can be edited only while the extension is not on all levels.
        /// </summary>
        public bool IsLevelEnabled
        {
            get { return !_allLevels; }
        }

        /// <summary>
        /// The extension, for instance ".jpg".
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// The levels the extension is saved on, for instance "1-2"; an empty expression means all
        /// levels.
        /// </summary>
        public string LevelExpression
        {
            get { return _levelExpression; }
            set
            {
                _levelExpression = value;
                NotifyOfPropertyChange(() => LevelExpression);
                AllLevels = string.IsNullOrEmpty(_levelExpression);
            }
        }

        /// <summary>
        /// Turning this on clears the level expression.
        /// </summary>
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
            }
        }

        /// <summary>
        /// Whether the row is selected in the list.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        /// <summary>
        /// Extensions are equal when their names and level expressions are; the level expressions
        /// are compared ignoring case, and the selection is left out.
        /// </summary>
        public bool Equals(ExtensionModel other)
        {
            if (other.Name == Name)
            {
                if (other.LevelExpression == LevelExpression || string.Equals(other.LevelExpression, LevelExpression, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
