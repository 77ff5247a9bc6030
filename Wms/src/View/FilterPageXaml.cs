/*
 * Binds FilterViewModel to the shared base content page so it can serve as a XAML page's base
 * class.
 */
using Common.Core.ViewModel;
using Wms.ViewModel;

namespace Wms.View
{
    public class FilterPageXaml : BaseContentPage<FilterViewModel>
    {
        public FilterPageXaml(FilterViewModel filterViewModel) : base(filterViewModel)
        {
        }
    }
}
