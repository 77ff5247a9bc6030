using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Page bound to a TViewModel, which is passed in or made by CreateViewModel on first access.
	/// </summary>
	public class BaseContentPage<TViewModel> : MainBaseContentPage where TViewModel: BaseViewModel, new()
	{
		#region Private members

		protected TViewModel _viewModel;
		/// <summary>
		/// Initializes the view model.
		/// <remarks>we can pass a view model for the page but we need to
		/// set in the BindingContext it in requisite time, according to algorithm in which
		/// a ViewModel lifecycle is implemented.</remarks>
		/// </summary>
		/// <value>The view model.</value>
		public TViewModel ViewModel => _viewModel ?? (_viewModel = CreateViewModel());

	    #endregion

		protected virtual TViewModel CreateViewModel() { return new TViewModel(); }

		~BaseContentPage()
		{
			_viewModel = null;
		}

		protected BaseContentPage()
		{
			// Reading ViewModel here calls CreateViewModel during the base constructor, before
			// derived constructors run.
			BindingContext = ViewModel;
		}

		protected BaseContentPage(TViewModel viewModel)
		{
			_viewModel = viewModel;
			// If the passed view model is null, ViewModel falls back to CreateViewModel.
			BindingContext = ViewModel;
		}


	}
}
