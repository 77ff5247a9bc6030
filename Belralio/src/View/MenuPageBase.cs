/*
 * Base for the side menu page. On load it asks the view model to reload the user channels. When a
 * channel is tapped, it broadcasts the change through MessagingCenter and moves the
 * current-channel label to that row. The other menu taps either send named messages on the
 * application object for other code to handle, or navigate inside the master-detail shell.
 */
using System.Collections.Generic;
using Common.Core;
using Belralio.ViewModel;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.View
{
    public class MenuPageBase : BelralioContentPageBase<MenuPageViewModel>
    {
		/// <summary>
		/// OnChannelSelected walks this list to clear every row's label, so it must be assigned
		/// before any channel is tapped.
		/// </summary>
		protected List<UserChannelView> UserChannelViews;

		protected override void OnLoaded()
		{
			base.OnLoaded();
			ViewModel.ReloadUserChannels();
		}


		protected void OnChannelSelected(UserChannelView channelCell, UserChannelViewModel userChannelViewModel )
		{
			MessagingCenter.Send<ApplicationBase, UserChannelViewModel>(ApplicationBase.Current, "CurrentChannelChanged", userChannelViewModel);
			// Clearing every row and then labelling the tapped one keeps the current-channel text
			// on exactly one row.
			foreach (var cell in UserChannelViews)
				cell.Detail = string.Empty;

            channelCell.Detail = string.Format("{0} {1}", BelralioResources.Current, BelralioResources.ChannelLowerCase);
		}

        protected virtual void ExitTapped(object sender, System.EventArgs e)
        {
            LogoutUser();
        }

        protected virtual void TypesTapped(object sender, System.EventArgs e)
        {
            // This assumes the menu's parent is a MasterDetailPage; the menu is hidden first and
            // the types page is then pushed onto the detail navigation without awaiting.
            var shell = (MasterDetailPage)Parent;
            shell.IsPresented = false;
            shell.Detail.Navigation.PushAsync(new ChannelTypesPage());
        }

        protected virtual void HelpTapped(object sender, System.EventArgs e)
        {
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "OpenHelpAction");
        }

        protected virtual void SettingsTapped(object sender, System.EventArgs e)
        {
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "OpenSettingsAction");
        }

        protected virtual void FeedbackTapped(object sender, System.EventArgs e)
        {
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "OpenFeedbackAction");
        }

    }
}
