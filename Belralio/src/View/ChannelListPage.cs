/*
 * Builds a channel list page around the view model of its base class. The constructor first sets
 * the target, channel code, search flag and title on that view model. It then binds the page title
 * and busy state to it and lays out an optional search bar above the list. The second constructor
 * runs the first with ChannelType and then replaces the title with the type's name. The list is
 * filled only once the page has loaded.
 */
using Belralio.Controls;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    /// <summary>
    /// A list of channels: followers or followings of a channel, the channels of a type, or a
    /// channel search (with a search bar).
    /// </summary>
    public class ChannelListPage : ChannelListPageXaml
    {
        public ChannelListPage(ChannelViewType type, string channelCode)
        {
            ViewModel.Target = type;
            ViewModel.CurrentChannelCode = channelCode;
            ViewModel.SearchEnabled = type == ChannelViewType.SearchChannels;
            // ChannelType has no case here, so its title comes from the second constructor, which
            // runs after this one.
            switch (type)
            {
                case ChannelViewType.Followers:
                    ViewModel.Title = BelralioResources.Followers;
                    break;
                case ChannelViewType.Following:
                    ViewModel.Title = BelralioResources.Following;
                    break;
                case ChannelViewType.SearchChannels:
                    ViewModel.Title = BelralioResources.SearchChannels;
                    break;
            }

            // Title and IsBusy follow the view model, so the title set later by the second
            // constructor still reaches the page.
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
            this.SetBinding(IsBusyProperty, nameof(ViewModel.IsBusy));

            var layout = new StackLayout { Spacing = 0 };
            if (ViewModel.SearchEnabled)
            {
                var searchBar = new SearchBar { Placeholder = BelralioResources.SearchChannels };
                // Each press copies the bar's current text into SearchString before rereading, so
                // the feed always uses the text as it was at the press.
                searchBar.SearchButtonPressed += async (sender, args) =>
                {
                    ViewModel.SearchString = searchBar.Text;
                    await ViewModel.ReReadFeed();
                };
                layout.Children.Add(searchBar);
            }
            // FillAndExpand gives the list all the height left below the search bar.
            layout.Children.Add(new ChannelListView { VerticalOptions = LayoutOptions.FillAndExpand });
            Content = layout;
        }

        public ChannelListPage(ChannelTypeViewModel type, string channelCode)
            : this(ChannelViewType.ChannelType, channelCode)
        {
            // Runs after the main constructor, so this title replaces whatever it set.
            ViewModel.FixedChannelTypeId = type.Id;
            ViewModel.Title = type.Name;
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // The first refresh waits for the load, by which time the target, channel code and any
            // fixed type id are already set.
            await ViewModel.RefreshElements();
        }
    }
}
