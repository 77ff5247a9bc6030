using Belralio.Resources;
using Common.Core.ViewModel;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The search tabs (channels, posts).
    /// </summary>
    public class SearchViewModel : BaseViewModel
    {
        public SearchViewModel()
        {
            Title = BelralioResources.Search;
        }
    }
}
