/*
 * Dialog model holding one filter value and its HtmlFilterType. Done closes with true and Cancel
 * with false. ParserOptionsWizardViewModel opens it through ShowDialog and, on acceptance, reads
 * Value and FilterType to build an XPath for its current filter.
 */
using Garsalix.Utils.Interfaces;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollector.Wizard.Views;
using Garsalix.Utils;

namespace NCollector.Wizard.ViewModels
{
    public class HtmlFilterWizardViewModel : Screen, IHtmlFilterWizardViewModel
    {
        private string _value;
        private HtmlFilterType _filterType;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChange(()=> Value);
            }
        }

        public HtmlFilterType FilterType
        {
            get { return _filterType; }
            set
            {
                _filterType = value;
                NotifyOfPropertyChange(() => FilterType);
            }
        }

        public void Done()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
