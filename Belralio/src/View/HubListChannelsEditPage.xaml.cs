/*
 * Lets the user build a list's channel selection by picking search suggestions and removing
 * entries, then moves on to hashtag editing. Two collections are kept in step: _selectedChannels
 * holds ChannelTag items bound to the on-screen list, and ViewModel.Channels holds the matching
 * ListTag items, both matched by channel code. Adding and removing update both together. The
 * channel list is hidden while suggestions show.
 */
using Common.Core.Tools;
using Belralio.Model;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class HubListChannelsEditPage : HubListChannelsEditPageXaml
    {
        /// <summary>
        /// Passed on unchanged to the hashtag page when Next is pressed.
        /// </summary>
        readonly bool _newList;
        readonly ObservableCollectionFast<ChannelTag> _selectedChannels = new ObservableCollectionFast<ChannelTag>();

        public HubListChannelsEditPage(HubListViewModel viewModel, bool newList) : base(viewModel)
        {
            InitializeComponent();
            _newList = newList;

            if (viewModel.Channels != null)
                _selectedChannels.AddRangeTop(viewModel.Channels.Select(tag => new ChannelTag { Code = tag.ChannelCode, Name = tag.ChannelName }).ToList(), true);

            ChannelEditor.ViewModel = new HubEditorHelpViewModel();

            ChannelEditor.SuggestionSelected += (sender, selectedItem) =>
            {
                var channel = selectedItem as ChannelTag;

                // A null item or a code already in the list only clears the suggestions, so each
                // code is listed at most once.
                if (channel == null || _selectedChannels.Any(tag => tag.Code.CompareEx(channel.Code)))
                {
                    ChannelEditor.ViewModel.ClearContext();
                    return;
                }

                // Creates the view model collection on the first add when it started out null.
                ViewModel.Channels = ViewModel.Channels ?? new ObservableCollection<ListTag>();
                _selectedChannels.Add(channel);
                ViewModel.Channels.Add(new ListTag { ChannelCode = channel.Code, ChannelName = channel.Name });
                ChannelEditor.Editor.Text = string.Empty;
                ChannelEditor.ViewModel.ClearContext();
            };

            ChannelEditor.Placeholder = Belralio.Resources.BelralioResources.SearchChannels;
            ChannelList.ItemsSource = _selectedChannels;

            var nextButton = new ToolbarItem
            {
                Text = Belralio.Resources.BelralioResources.Next
            };

            nextButton.Clicked += delegate
            {
                done();
            };

            ToolbarItems.Add(nextButton);
            ChannelEditor.ViewModel.SuggestionsVisibleChanged += (sender, args) => ChannelList.IsVisible = !ChannelEditor.ViewModel.IsSuggestionsVisible;
        }

        async void done()
        {
            // Navigation is queued on the UI thread, with the same view model handed to the next
            // page.
            Device.BeginInvokeOnMainThread(async () => { await Navigation.PushAsync(new HubListHashTagsEditPage(ViewModel, _newList)); });
        }

        void removeChannel(object sender, EventArgs arguments)
        {
            var image = sender as Image;
            var channel = image?.BindingContext as ChannelTag;
            var code = channel?.Code;

            // Removes every entry with the tapped code, rebuilding the displayed list and
            // replacing the view model collection.
            var selectedChannels = _selectedChannels.ToList();
            selectedChannels.RemoveAll(tag => tag.Code.CompareEx(code));
            _selectedChannels.Reset(selectedChannels);

            var channels = ViewModel.Channels.ToList();
            channels.RemoveAll(tag => tag.ChannelCode.CompareEx(code));
            ViewModel.Channels = new ObservableCollection<ListTag>(channels);
        }
    }
}
