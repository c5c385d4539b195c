namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// The phase a crawl is in and how far it is through that phase's items.
    /// </summary>
    public class ProgressingComponent : NotifyingObject
    {
        private string _phaseDescription;
        private int _currentItem;
        private int _totalItems;

        public string PhaseDescription
        {
            get { return _phaseDescription; }
        }

        public int CurrentItem
        {
            get { return _currentItem; }
        }

        public int TotalItems
        {
            get { return _totalItems; }
        }

        /// <summary>
        /// CurrentItem as a whole percentage of TotalItems; 0 while there are no items.
        /// </summary>
        public int Percent
        {
            get { return _totalItems > 0 ? (int)(100L * _currentItem / _totalItems) : 0; }
        }

        internal void Update(string phaseDescription, int currentItem, int totalItems)
        {
            if (_phaseDescription != phaseDescription)
            {
                _phaseDescription = phaseDescription;
                NotifyOfPropertyChange(() => PhaseDescription);
            }
            _currentItem = currentItem;
            _totalItems = totalItems;
            NotifyOfPropertyChange(() => CurrentItem);
            NotifyOfPropertyChange(() => TotalItems);
            NotifyOfPropertyChange(() => Percent);
        }
    }
}
