/*
 * Empty sample class that MainViewModelDesign places in ActiveItem.
 */
using NCollector.Model;
namespace NCollector.DesignTime
{
    public class HomeViewModelDesign
    {
        public HomeViewModelDesign()
        {
        }
    }
}
