/*
 * Lets the user review and edit a chat's members, for either a new chat or an existing
 * ChatViewModel, and confirm with a Done toolbar button. The list shows _selectedChannels, which
 * holds one channel view model per entry in ViewModel.Members. Members added to ViewModel.Members
 * are mirrored into that list by a CollectionChanged handler. Tapping a row removes that member
 * from both lists after the user confirms. On Done, an existing chat's member codes go to
 * ChatRepository, the theme is saved when set, and the page is popped before ChatCreated is sent.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Belralio.Factory;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	public partial class ChatSettingsPage 
	{
		/// <summary>
		/// True only with the parameterless constructor; then done sends no member change to
		/// ChatRepository.
		/// </summary>
		readonly bool _newChat;
		readonly ObservableCollectionFast<ChannelViewModel> _selectedChannels = new ObservableCollectionFast<ChannelViewModel>();

		public ChatSettingsPage() 
		{
			_newChat = true;
			initialize();
			this.Title = string.Format("{0} {1}", BelralioResources.NewIt, BelralioResources.ChatLowerCase);
		}
		public ChatSettingsPage(ChatViewModel chat) : base(chat) 
		{
			_newChat = false;
			initialize();
			this.Title = BelralioResources.Settings;
		}

		async void done() 
		{
			// With one member the toast is skipped, but the theme check below still requires two
			// or more members.
			if (!_selectedChannels.Any()) 
			{
				UserDialogs.Instance.Toast(BelralioResources.LessThanTwoMembers);
				return;
			}
			if (!_newChat)
				await ChatRepository.ChangeMembers(Settings.CurrentChannelCode, ViewModel.ChatId, _selectedChannels.Select(member => member.Code.Replace("@", "")).ToList());
			if (_selectedChannels.Count >= 2 && !string.IsNullOrEmpty(ViewModel.Theme))
				await ChatRepository.ChangeTheme(ViewModel.ChatId, ViewModel.Theme);
			// The page is popped before ChatCreated is sent.
			await Navigation.PopAsync();
			MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "ChatCreated");
		}

		async void addMembers(object sender, EventArgs arguments)
		{
			var page = new AddMembersPage(ViewModel);
			await Navigation.PushModalAsync(page.WithinNavigationPage());
		}

		void initialize() 
		{
			// Runs first because ChannelList and ThemeEntry, used below, are created here.
			InitializeComponent();
			ChannelList.ItemsSource = _selectedChannels;
			ChannelList.ItemTapped += async (sender, args) =>
			{
				if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
					return;
				// Matches on the Code of ChannelList.SelectedItem, not on the tapped item passed
				// in args.
				var channelViewModel = _selectedChannels.SingleOrDefault(member => member.Code == (ChannelList.SelectedItem as ChannelViewModel)?.Code);
				if (channelViewModel != null)
					_selectedChannels.Remove(channelViewModel);
				var chatMemberViewModel = ViewModel.Members.SingleOrDefault(member => member.Code == (ChannelList.SelectedItem as ChannelViewModel)?.Code);
				if (chatMemberViewModel != null)
					ViewModel.Members.Remove(chatMemberViewModel);
			};
			// Seeds the list from the current members; rows without a name then have their details
			// loaded synchronously, and the icon and name are copied in.
			_selectedChannels.Reset(ViewModel.Members.Select(item => DependencyService.Get<IChannelViewModelFactory>().GetViewModel(item.Code)).ToList());
			var factory = DependencyService.Get<IChannelViewModelFactory>();
			foreach (var member in _selectedChannels) 
			{
				var memberViewModel = factory.GetViewModel(member.Code);
				if (string.IsNullOrEmpty(memberViewModel.Name))
					AsyncHelpers.RunSync(()=>memberViewModel.LoadDetails());
				member.Icon = memberViewModel.Icon;
				member.Name = memberViewModel.Name;
			}
			ViewModel.Members.CollectionChanged += (sender, args) => 
			{
				switch (args.Action) 
				{
					case NotifyCollectionChangedAction.Add:
						// Each new member gets its channel view model from the factory, so members
						// added elsewhere appear in this list.
						foreach (ChatMemberViewModel memberViewModel in args.NewItems)
						{
							_selectedChannels.Add(DependencyService.Get<IChannelViewModelFactory>().GetViewModel(memberViewModel.Code));
						}
						break;
           			case NotifyCollectionChangedAction.Remove:
						_selectedChannels.Remove(args.OldItems.Cast<ChatMemberViewModel>().Select(item =>DependencyService.Get<IChannelViewModelFactory>().GetViewModel(item.Code)));
						break;
				}
			};
			var doneButton = new ToolbarItem
			{
				Text = BelralioResources.Done,
				Priority = -1
			};
			// The Priority of -1 set above orders this button among the toolbar items.
			doneButton.Clicked += delegate { done(); };
			ThemeEntry.IsVisible = true;
			ToolbarItems.Add(doneButton);
		}
	}
}
