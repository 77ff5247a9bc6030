/*
 * Builds a new chat from channels picked in a suggestion editor. In single mode, picking a channel
 * at once creates a one-to-one dialog. The Group toggle shows the member list and theme entry and
 * adds a Done button, which creates a group from the collected members. On success the new chat
 * page is slipped under this page and this page is popped, so Back skips the creation page;
 * "ChatCreated" is then broadcast.
 */
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateChatPage : CreateChatPageXaml
	{
        /// <summary>
        /// False means single mode: a picked suggestion finishes creation at once; true means
        /// members accumulate until Done.
        /// </summary>
        private bool _multipleMembers;
		public CreateChatPage ()
		{
		    Title = BelralioResources.NewChat;
			initialize();
		}

	    /// <summary>
	    /// isDialog is true from the single-pick path and false from the Done button.
	    /// </summary>
	    private async void done(bool isDialog)
	    {
	        // Only an empty member list is rejected; a single member goes through.
	        if (!ViewModel.Members.Any())
	        {
	            UserDialogs.Instance.Toast(BelralioResources.LessThanTwoMembers);
	            return;
	        }

            // Member codes are sent without "@", so "@news" is sent as "news".
            var result = await ChatRepository.CreateChat(Settings.CurrentChannelCode, ViewModel.Theme, ViewModel.Members.Select(member => member.Code.Replace("@",string.Empty)).ToList(), isDialog);
	        // On a null or failed result the page is just popped, with no chat opened and no
	        // message sent.
	        if (result == null || !result.Success)
	        {
	            await Navigation.PopAsync();
	            return;
	        }

	        // The chat page must be inserted before popping, so that the pop reveals it instead of
	        // the page below this one.
	        Navigation.InsertPageBefore(ChatPageCache.Instance[new ChatViewModel(result.Chat)], this);
            await Navigation.PopAsync();
	        MessagingCenter.Send(ApplicationBase.Current, "ChatCreated");
	    }

        public class ChatChannelsHelpViewModel : ChannelHelpViewModel
        {
            /// <summary>
            /// Suggestions are loaded once at construction with an empty search, so the list shows
            /// before anything is typed.
            /// </summary>
            public ChatChannelsHelpViewModel()
            {
                IsSuggestionsAlwaysVisible = true;
                ReReadSuggestions(string.Empty);
            }

            public override bool SearchCondition(string messageText)
            {
                // Returning true lets every text, empty included, trigger a suggestion search.
                return true;
            }

            /// <summary>
            /// Cached following list, fetched again while it is null or empty.
            /// </summary>
            private List<Channel> _subscriptions;

            public override async System.Threading.Tasks.Task<List<object>> GetSuggestionsInner(string searchString)
            {
                if (_subscriptions == null || !_subscriptions.Any()) _subscriptions = (await ChatRepository.GetFollowing(Settings.CurrentChannelCode)).Channels;
                // Matches on code prefix or name substring; with "ne", "news" or a name holding
                // "ne" both match.
                var subscriptions = _subscriptions.Where(channel => channel.Code.StartsWith(searchString) || channel.Name.Contains(searchString)).ToList();

                // Only when no subscription matches does it fall back to a server search from
                // offset 0; null is returned when neither finds anything.
                var channels = (!subscriptions.Any() ? (await ChatRepository.GetChannels(Settings.CurrentChannelCode, 0, searchString))?.Channels : subscriptions) ?? null;
                return channels == null || !channels.Any() ? null : channels.Select(channel => new ChannelTag
                {
                    Code = channel.Code,
                    Icon = channel.Icon,
                    Name = channel.Name,
                    Following = channel.Following
                }).Cast<object>().ToList();
            }
        }

	    private void initialize()
	    {
	        InitializeComponent();

	        ChannelEditor.ViewModel = new ChatChannelsHelpViewModel();

	        ChannelEditor.SuggestionSelected += async (sender, arguments) =>
	        {
	            var channelTag = arguments as ChannelTag;
	            if (channelTag != null)
	            {
	                // A duplicate pick shows a toast and returns before the editor text is
	                // cleared.
	                var channelCode = channelTag.Code.Replace("@", string.Empty);
	                if (
                        ViewModel.Members.Any(member => Common.Core.Tools.Text.CompareEx(member.Code, channelCode)))
	                {
	                    UserDialogs.Instance.Toast(BelralioResources.AlreadyAdded);
	                    return;
	                }

	                var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);

	                // A view model without a name has its details loaded first, so the member gets
	                // a name and icon.
	                if (string.IsNullOrEmpty(channelViewModel.Name))
	                {
	                    await channelViewModel.LoadDetails();
	                }

	                var newMember = new ChatMemberViewModel
	                {
                        Code = channelViewModel.Code,
                        Icon = channelViewModel.Icon,
                        IsBot = channelViewModel.IsBot,
                        Name = channelViewModel.Name
 	                };

	                // Tapping a member asks for confirmation before removing it.
	                newMember.TapCommand = new Command(async () =>
	                {
	                    if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
	                    {
	                        return;
	                    }

	                    ViewModel.Members.Remove(newMember);
	                });


	                ViewModel.Members.Add(newMember);

	                if (!_multipleMembers)
	                {
	                    // done is async void and not awaited; the return also skips clearing the
	                    // editor.
	                    done(true);
	                    return;
	                }
	            }

	            ChannelEditor.Editor.Text = string.Empty;
	        };

	        // Created here but only added to the toolbar while group mode is on.
	        var doneButton = new ToolbarItem {Text = BelralioResources.Done, Priority = 1};
	        doneButton.Clicked += (sender, args) =>
	        {
	            done(false);
	        };

	        var multipleButton = new ToolbarItem {Text = BelralioResources.Group};
	        ToolbarItems.Add(multipleButton);
	        multipleButton.Clicked += (sender, args) =>
	        {
	            _multipleMembers = !_multipleMembers;

	            MembersStack.IsVisible = _multipleMembers;
	            multipleButton.Text = _multipleMembers ? $"{BelralioResources.OneMember}" : BelralioResources.Group;
	            ThemeEntry.IsVisible = _multipleMembers;
	            Title = _multipleMembers ? BelralioResources.NewGroup : BelralioResources.NewChat;

	            // Leaving group mode removes Done and replaces Members with an empty collection,
	            // dropping any picked members.
	            if (!_multipleMembers)
	            {
	                ToolbarItems.Remove(doneButton);
	                ViewModel.Members = new ObservableCollectionFast<ChatMemberViewModel>();
	            }
	            else ToolbarItems.Add(doneButton);
	        };
	    }
	}
}
