using Common.Core.ViewModel;
using Xamarin.Forms;

namespace Common.Core.ServiceProvider
{
    /// <summary>
    /// Tabbed page whose view model comes from DependencyService when one is registered.
    /// </summary>
    public class BaseTabbedPageDI<TViewModel> : BaseTabbedPage<TViewModel> where TViewModel : BaseViewModel, new()
    {
        protected override TViewModel CreateViewModel() =>
            DependencyService.Get<TViewModel>(DependencyFetchTarget.NewInstance) ?? new TViewModel();
    }
}
