/*
 * Defines a page typed to HubListViewModel that adds nothing of its own beyond the base page it
 * extends.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.ViewModel;

namespace Belralio.View
{
    public class HubListHashTagsEditPageXaml : BelralioContentPageBase<HubListViewModel>
    {
        #region Constructors

        /// <summary>
        /// The view model is only handed on to the base constructor.
        /// </summary>
        public HubListHashTagsEditPageXaml(HubListViewModel viewModel): base(viewModel)
		{
		}

        #endregion
    }
}
