/*
 * Lets the user name a hub list, then moves on to editing that list's channels. The parameterless
 * constructor marks the list as new, and the view-model constructor marks it as existing. The
 * toolbar button checks the name, shows a toast if it fails, and otherwise pushes the channel-edit
 * page with the same view model and the new-list flag.
 */
using System;
using Xamarin.Forms;
using Belralio.ViewModel;
using Acr.UserDialogs;
using Belralio.Resources;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Non-generic base so the XAML partial can derive from BelralioContentPageBase with
    /// HubListViewModel.
    /// </summary>
    public class EditListPageXaml : BelralioContentPageBase<HubListViewModel>
    {
        protected EditListPageXaml()
            : base()
        {

        }

        protected  EditListPageXaml(HubListViewModel viewModel)
            : base(viewModel)
        {

        }

    }
    public partial class EditListPage : EditListPageXaml
	{
        private readonly bool _newList;

	    public EditListPage()
	        : base()
	    {
	        initialize();
            _newList = true;
	    }

        public EditListPage(HubListViewModel viewModel)
            : base(viewModel)
        {
            initialize();
            _newList = false;
        }

        /// <summary>
        /// Shared by both constructors; loads the XAML tree before adding the toolbar item.
        /// </summary>
        private void initialize()
        {
            InitializeComponent();

            // confirm
            var okButton = new ToolbarItem { Text = BelralioResources.Next, Priority = -1 };
            okButton.Clicked += done;
            ToolbarItems.Add(okButton);
        }


        void cancel(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        private async void done(object sender, EventArgs args)
        {
            // Navigation is blocked when Name is blank or differs from the entry text, for example
            // "Work" against "Work ".
            if (string.IsNullOrWhiteSpace(ViewModel.Name) || !ViewModel.Name.Equals(ListName.Text))
            {
                UserDialogs.Instance.Toast(BelralioResources.NeedToSetListName);
                return;
            }
            // Show them AddChannel page
            Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new HubListChannelsEditPage(ViewModel,_newList)));
        }

	}
}
