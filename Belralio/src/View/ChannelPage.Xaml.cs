/*
 * Shows one channel as a Xamarin.Forms page, builds its toolbar items and refreshes the view
 * model's elements once the page loads. A notifications item toggles the channel's subscription
 * through an action sheet. A send-message item is added only when messaging is allowed. It looks
 * up an existing two-member dialog between the current channel and this one, creates one if none
 * exists, and then pushes a chat page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
	public partial class ChannelPage : ChannelPageXaml
	{
		#region -- Public constructor --

		/// <summary>
		/// Toolbar items are built once here, so the messaging item reflects the settings and view
		/// model state at construction time only.
		/// </summary>
		public ChannelPage(ChannelViewModel channelViewModel) : base(channelViewModel)
		{
			InitializeComponent();

			createNotificationsMenu();
			createSendMessageToolbarButton();
		}

		#endregion

		#region -- Overrided methods --

		protected override Dictionary<string, string> GetTrackMetadata()
		{
			return new Dictionary<string, string> {{"channel", ViewModel.Code}};
		}

		protected override async void OnLoaded()
		{
			await ViewModel.RefreshElements();
		}

		#endregion

		#region -- Private helpers --

		private void createNotificationsMenu()
		{
			var notificationsToolbar = new ToolbarItem
			{
				Text = BelralioResources.Notifications,
				Icon = "notifications.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 2
			};
			notificationsToolbar.Clicked += notificationsMenuButtonClicked;
			ToolbarItems.Add(notificationsToolbar);
		}

		private void createSendMessageToolbarButton()
		{
			// Both the current channel and the viewed channel must allow messaging; if either does
			// not, no send item is shown.
			if (!Settings.CurrentChannel.Messaging || !ViewModel.Messaging)
				return;

			var sendRequestToolbar = new ToolbarItem
			{
				Text = BelralioResources.SendPost,
				Icon = "chat.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 1
			};
			sendRequestToolbar.Clicked += openChat;
			ToolbarItems.Add(sendRequestToolbar);
		}

		#endregion

		#region -- Events --

		private async void notificationsMenuButtonClicked(object sender, EventArgs eventArgs)
		{
			// The offered option is the opposite of the current state, e.g. an already subscribed
			// channel offers to stop notifications.
			var showNotifications = ViewModel.IsNotificationSubscribed
				? BelralioResources.DoNotReceiveNotifications
				: BelralioResources.ReceiveNotifications;
			var action = await DisplayActionSheet(
				BelralioResources.MakeChoice, BelralioResources.Cancel, null, showNotifications);
			// Cancel or dismissing the sheet yields a different string, so the subscription only
			// changes when the offered option is picked.
			if (action == showNotifications)
				await ViewModel.ChangeNotificationsSubscriptionState();
		}

		private async void openChat(object sender, EventArgs eventArgs)
		{
			Chat necessaryChat = null;

			var searchOpenedChatResults = await ChatRepository.GetChats(Settings.CurrentChannelCode);
			// A matching dialog has exactly two members, each of whose codes equals either the
			// current channel's code or this channel's code.
			var openedChat = searchOpenedChatResults.Chats.FirstOrDefault(chat => (
				chat.Members.Members.Count == 2 &&
				chat.Members.Members.TrueForAll(member =>
					Common.Core.Tools.Text.CompareEx(member.Code, Settings.CurrentChannelCode) ||
					Common.Core.Tools.Text.CompareEx(member.Code, ViewModel.Code))
			));
			if (openedChat != null)
				necessaryChat = openedChat;
			else
			{
				// If creation fails, necessaryChat stays null and no chat page is opened.
				var createChatResult = await ChatRepository.CreateChat(
					Settings.CurrentChannelCode, string.Empty, new List<string> {ViewModel.Code}, isDialog: true);
				if(createChatResult.Success)
					necessaryChat = createChatResult.Chat;
			}

			if (necessaryChat != null)
			{
				var lastPage = Navigation.NavigationStack.LastOrDefault();
				// Skips the push when a chat page is already on top of the stack.
				if (lastPage == null || !(lastPage is SignalRChatPage))
				{
					Device.BeginInvokeOnMainThread(async () =>
						await Navigation.PushAsync(
							Tools.ChatPageCache.Instance[new ChatViewModel(necessaryChat)]));
				}
			}
		}

		#endregion
	}
}
