/*
 * Searches hubs by text and checks whether the same text names a channel. Setting SearchString
 * clears the feed so LoadPrevious and LoadNext reload results for it. TryFoundChannel looks up a
 * channel from the search text, and the Channel setter copies its code, name and icon into
 * bindable fields or clears them when nothing is found. OpenChannelCommand asks the app to open
 * that channel.
 */
using System;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Tools;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using System.Collections.Generic;
using Belralio.Model;

namespace Belralio.ViewModels
{
    public class SearchHubsViewModel : HubFeedViewModel
    {
        private string _searchString;
        private string _channelCode;
        private string _channelName;
        private string _channelIconUrl;
        private bool _channelFound;
        private ChannelDetails _channel;

        public string NoSearchResultText => string.Format(BelralioResources.NoSearchResult, SearchString);

        /// <summary>
        /// A new search string discards the current results so the feed reloads for it, and the
        /// no-result text names it.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                SetPropertyChanged(ref _searchString, value);
                SetPropertyChanged(nameof(NoSearchResultText));
                // A new, empty collection replaces the results instead of clearing the old one.
                Elements = new ObservableCollectionFast<HubViewModel>();
                // The new list is empty: "nothing found" until the search brings posts.
                State = HubsState.NoData;
            }
        }

        public string ChannelCode
        {
            get { return _channelCode; }
            set
            {
                // Set from the value before it is stored: any non-empty code counts as found.
                ChannelFound = !string.IsNullOrEmpty(value);
                SetPropertyChanged(ref _channelCode, value);
            }
        }

        public string ChannelName
        {
            get { return _channelName; }
            set
            {
                SetPropertyChanged(ref _channelName, value);
            }
        }

        public string ChannelIconUrl
        {
            get { return _channelIconUrl; }
            set
            {
                SetPropertyChanged(ref _channelIconUrl, value);
            }
        }

        public bool ChannelFound
        {
            get { return _channelFound; }
            set
            {
                SetPropertyChanged(ref _channelFound, value);
            }
        }

        public Model.ChannelDetails Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;

                // A null channel, or one without a code, clears all fields and reports no match.
                if (string.IsNullOrEmpty(_channel?.Code))
                {
                    ChannelIconUrl = ChannelName = ChannelCode = null;
                    ChannelFound = false;
                    return;
                }

                ChannelCode = _channel.Code;
                ChannelName = _channel.Name;
                // A channel with no icon falls back to the bundled "profile.png"; otherwise its
                // icon is turned into a content file URL.
                ChannelIconUrl = string.IsNullOrEmpty(_channel.Icon)
                    ? "profile.png"
                    : _channel.Icon.GetContentFileUrl();
                ChannelFound = true;
            }
        }

        private Command _openChannelCommand;

        public Command OpenChannelCommand => _openChannelCommand ?? (_openChannelCommand = new Command(openChannel));

        public SearchHubsViewModel()
        {
            Title = BelralioResources.Hubs;
        }

        public async Task TryFoundChannel()
        {
            if (string.IsNullOrEmpty(SearchString))
            {
                // Empty search text clears any channel shown before.
                Channel = null;
                return;
            }

            // Every '#' is removed, so "#news" looks up the channel "news";
            // Settings.CurrentChannel must already be set.
            var correctChannelCode = SearchString.Replace("#", string.Empty);
            Channel = await ChannelsRepository.GetChannelDetails(Settings.CurrentChannel.Code, correctChannelCode);
        }

        private void openChannel()
        {
            // Sent on the UI thread with the code of the channel that was found.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(Common.Core.ApplicationBase.Current, ApplicationBase.OpenChannelAction, ChannelCode));
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            var result = await HubsRepository.SearchPreviousHubs(dateTime, SearchString);

            if (result.Hubs != null)
            {
                // A page size of 0 keeps paging on; otherwise more data is expected only after a
                // full page, for example 20 hubs with a page size of 20.
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Hubs.Count;
            }

            return GetHubViewModels(result.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            // Loading forward does not change HasMoreData.
            var result = await HubsRepository.SearchNextHubs(dateTime, SearchString);

            return GetHubViewModels(result.Hubs);
        }
    }
}
