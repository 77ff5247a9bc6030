using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// Tabbed page bound to a TViewModel, which is passed in or made on first access.
    /// </summary>
    public class BaseTabbedPage<TViewModel> : TabbedPage where TViewModel : BaseViewModel, new()
    {
        protected TViewModel _viewModel;

        public TViewModel ViewModel => _viewModel ?? (_viewModel = CreateViewModel());

        protected virtual TViewModel CreateViewModel() => new TViewModel();

        public BaseTabbedPage()
        {
            BindingContext = ViewModel;
        }

        public BaseTabbedPage(TViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Drops the page's message subscriptions; the base page has none.
        /// </summary>
        public virtual void UnsubscribeFromMessages()
        {
        }
    }
}
