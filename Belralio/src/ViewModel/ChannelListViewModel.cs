/*
 * Feeds a paged channel list for four views: followers, following, channels of one type, and a
 * free search. Which one is shown depends on Target. Pages are only ever loaded backward. Each
 * page asks the repository for the next set of channels and turns them into view models that the
 * channel factory shares by channel code. LoadChannelTypes separately fills the type list used to
 * pick a type.
 */
using Common.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.Tools;
using Belralio.Factory;
using System.Threading.Tasks;
using Common.Core.ViewModel;
using Belralio.Repository;
using Belralio.Model;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class ChannelListViewModel : FeedViewModelBase<int, ChannelViewModel>
    {
        public ChannelViewType Target { get; set; }

        public string CurrentChannelCode { get; set; }

        public string FixedChannelTypeId { get; set; }

        public ObservableCollectionFast<ChannelTypeViewModel> ChannelTypes { get; set; }

        private string _searchString;

        public string SearchString
        {
            get { return _searchString; }
            // A new search string re-enables paging so the next load asks the server again.
            set { SetPropertyChanged(ref _searchString, value); HasMoreData = true; }
        }

        private bool _searchEnabled;

        public bool SearchEnabled
        {
            get { return _searchEnabled; }
            set { SetPropertyChanged(ref _searchEnabled, value); }
        }

        public ObservableCollectionFast<ChannelViewModel> Channels { get; set; }

        public ChannelListViewModel()
        {
            // Elements and Channels point to the same collection, so loads by the base feed show
            // up in Channels.
            Elements = Channels = new ObservableCollectionFast<ChannelViewModel>();
            ChannelTypes = new ObservableCollectionFast<ChannelTypeViewModel>();
        }

        public async Task LoadChannelTypes()
        {
            var channelTypes = new List<ChannelTypeViewModel>();
            var types = await ChannelsRepository.GetTypes();

            if (types != null)
            {
                foreach (var type in types.OrderBy(type => type.Sort))
                {
                    // Types with Sort 0 are left out; the others keep ascending Sort order.
                    if (type.Sort != 0)
                        channelTypes.Add(new ChannelTypeViewModel(type));
                }
            }

            // The whole type list is replaced in one step, and becomes empty if the request
            // returned null.
            ChannelTypes.Reset(channelTypes);
        }

        protected override async Task<IEnumerable<ChannelViewModel>> LoadPrevious(int followersQt)
        {
            Task<ChannelsRequestResult> task = null;
            var code = Settings.CurrentChannelCode;

            switch (Target)
            {
                case ChannelViewType.Followers:
                    // Follower and following lists are asked for the channel being viewed, with
                    // the user's current channel as context; they get no offset or search string.
                    task = ChannelsRepository.GetFollowers(CurrentChannelCode, code);
                    break;
                case ChannelViewType.Following:
                    task = ChannelsRepository.GetFollowing(CurrentChannelCode, code);
                    break;
                case ChannelViewType.ChannelType:
                    // The number of channels already loaded is sent as the offset, so each call
                    // fetches the following page.
                    task = ChannelsRepository.GetChannels(code, Elements.Count, SearchString, FixedChannelTypeId);
                    break;
                case ChannelViewType.SearchChannels:
                    task = ChannelsRepository.GetChannels(code, Elements.Count, SearchString);
                    break;
            }

            // Any other Target loads nothing.
            if (task == null)
                return null;

            var result = await task;
            var channels = result.Channels;

            if (channels != null)
            {
                // More data is expected only after a full, non-empty page: a page size of 20 with
                // 20 channels keeps paging; 7 channels, or none, stops it.
                HasMoreData = result.PageSize == channels.Count && channels.Any();
            }

            return getViewModels(result.Channels);
        }

        /// <summary>
        /// Loading forward always returns an empty list.
        /// </summary>
        protected override Task<IEnumerable<ChannelViewModel>> LoadNext(int followersQt) => Task.Run<IEnumerable<ChannelViewModel>>(() => new List<ChannelViewModel>());

        protected override int GetFirstKeyValue() => Elements.LastOrDefault()?.FollowersQt ?? 0;

        protected override int GetLastKeyValue() => Elements.LastOrDefault()?.FollowersQt ?? 0;

        protected override int GetKeyValue(ChannelViewModel element) => element.FollowersQt;

        static IEnumerable<ChannelViewModel> getViewModels(IEnumerable<Channel> channels)
        {
            var result = new List<ChannelViewModel>();
            var factory = DependencyService.Get<IChannelViewModelFactory>();

            foreach (var channel in channels ?? new List<Channel>())
            {
                // View models come from the factory by channel code, so a channel shown in several
                // lists uses one instance, updated here with the latest model.
                var viewModel = factory.GetViewModel(channel.Code);
                viewModel.SetModel(channel);
                result.Add(viewModel);
            }

            return result;
        }
    }
}
