/*
 * Gives the add-hub page a page base tied to AddHubViewModel, optionally passing in a supplied
 * view model.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
    public class AddHubPageXaml : BelralioContentPageBase<AddHubViewModel>
    {
		public AddHubPageXaml() { }
        public AddHubPageXaml(AddHubViewModel viewModel): base(viewModel) { }
    }
}
