/*
 * Empty base class binding the tabbed search page to SearchViewModel.
 */
using Common.Core.ViewModel;
using Belralio.ViewModel;

namespace Belralio.View
{
    public class SearchPageXaml : BaseTabbedPage<SearchViewModel>
    {
    }
}
