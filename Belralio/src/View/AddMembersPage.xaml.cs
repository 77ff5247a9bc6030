/*
 * Lets the user build a chat's member list by picking channels from an editor that suggests as
 * they type, working directly on the view model's Members collection. The editor's helper view
 * model shares that same collection, so its suggestions hide anyone already added. Every member,
 * existing or newly added, gets a tap command that removes it after a yes/no prompt. A Done
 * toolbar item closes the modal page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.Core.Controls;
using Common.Core.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMembersPage : AddMembersPageXaml
    {
        public AddMembersPage()
        {
            Initialize();
        }

        public AddMembersPage(ChatViewModel viewModel)
            : base(viewModel)
        {
            Initialize();
        }

        private void Initialize()
        {
            Title = BelralioResources.NewChat;

            InitializeComponent();

            // The helper gets the same collection instance rather than a copy, so adds and removes
            // here are seen by its suggestion filter.
            ChannelEditor.ViewModel = new ChatMembersHelpViewModel
            {
                Members = ViewModel.Members
            };

            // Members already in the view model need the delete-on-tap command as well; new ones
            // get it when they are added.
            foreach (var member in ViewModel.Members)
            {
                InitializeMemberTapCommand(member);
            }

            ChannelEditor.SuggestionSelected += async (sender, arguments) =>
            {
                var channel = arguments as ChannelTag;

                if (channel != null)
                {
                    // The code is stripped of "@" before the duplicate check, so for example
                    // "@team" is compared as "team".
                    var channelCode = channel.Code.Replace("@", string.Empty);

                    if (ViewModel.Members.Any(member => Text.CompareEx(member.Code, channelCode)))
                    {
                        UserDialogs.Instance.Toast(BelralioResources.AlreadyAdded);
                        return;
                    }

                    var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);

                    // Details are fetched only when the factory's view model has no name yet.
                    if (string.IsNullOrEmpty(channelViewModel.Name))
                    {
                        await channelViewModel.LoadDetails();
                    }

                    var memberViewModel = new ChatMemberViewModel
                    {
                        Code = channelViewModel.Code,
                        Icon = channelViewModel.Icon,
                        IsBot = channelViewModel.IsBot,
                        Name = channelViewModel.Name
                    };

                    InitializeMemberTapCommand(memberViewModel);
                    ViewModel.Members.Add(memberViewModel);
                }

                // The duplicate path returns earlier, so there the typed text and suggestions are
                // left as they are.
                ChannelEditor.Editor.Text = string.Empty;
                await ChannelEditor.ViewModel.ReReadSuggestions(ChannelEditor.Editor.Text);
            };

            var doneItem = new ToolbarItem
            {
                Text = BelralioResources.Done,
                Priority = -1
            };
            doneItem.Clicked += (sender, args) =>
            {
                // The pop is not awaited and runs without animation.
                Navigation.PopModalAsync(false);
            };
            ToolbarItems.Add(doneItem);
        }

        private void InitializeMemberTapCommand(ChatMemberViewModel member)
        {
            member.TapCommand = new Command(async () =>
            {
                var result = await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No);

                if (!result)
                {
                    return;
                }

                ViewModel.Members.Remove(member);
            });
        }

        private class ChatMembersHelpViewModel : CreateChatPage.ChatChannelsHelpViewModel
        {
            public ObservableCollectionFast<ChatMemberViewModel> Members { get; set; }

            public override async System.Threading.Tasks.Task<List<object>> GetSuggestionsInner(string searchString)
            {
                var suggestions = await base.GetSuggestionsInner(searchString);

                // A null result from the base is passed through as null; suggestions that are not
                // a ChannelTag have a null code and are kept unless a member's code is also null.
                return suggestions?.Where(channel => Members.All(member => member.Code != (channel as ChannelTag)?.Code)).ToList();
            }
        }
    }
}
