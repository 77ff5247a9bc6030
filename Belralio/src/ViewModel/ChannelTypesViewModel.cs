/*
 * Fetches the channel types from the repository and wraps each one in a view model that can ask
 * for its channels to be opened. ChannelTypesViewModel loads every type in a single LoadPrevious
 * call, drops types with Sort 0 and keeps the rest in ascending Sort order, while LoadNext adds
 * nothing. Each ChannelTypeViewModel copies the model's values when it is built, derives IconUrl
 * from Icon, and its command broadcasts itself through MessagingCenter for a handler to act on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;
using ChannelType = Belralio.Model.ChannelType;

namespace Belralio.ViewModel
{
    public class ChannelTypesViewModel : FeedViewModelBase<int, ChannelTypeViewModel>
    {
        public ChannelTypesViewModel()
        {
            Title = BelralioResources.Channels;
        }

        /// <summary>
        /// Returns an empty list, so every type comes from LoadPrevious.
        /// </summary>
        protected override Task<IEnumerable<ChannelTypeViewModel>> LoadNext(int value) => Task.Run<IEnumerable<ChannelTypeViewModel>>(() => new List<ChannelTypeViewModel>());

        /// <summary>
        /// Each call fetches the whole type list again and builds new view models. Sorting before
        /// filtering means sorts 3, 0, 1 give the visible list 1, 3.
        /// </summary>
        protected override async Task<IEnumerable<ChannelTypeViewModel>> LoadPrevious(int value)
        {
            var channelTypes = new List<ChannelTypeViewModel>();
            var types = await ChannelsRepository.GetTypes();

            // Needs a non-null type list from the repository.
            foreach (var type in types.OrderBy(type => type.Sort))
            {
                if (type.Sort != 0)
                    channelTypes.Add(new ChannelTypeViewModel(type));
            }

            return channelTypes;
        }

        /// <summary>
        /// Types come in one request, so paging keys are fixed at 0.
        /// </summary>
        protected override int GetFirstKeyValue() => 0;

        protected override int GetLastKeyValue() => 0;

        /// <summary>
        /// Elements are keyed by their Sort value, even though the first and last keys stay 0.
        /// </summary>
        protected override int GetKeyValue(ChannelTypeViewModel element) => element.Sort;

        // Kept in LoadPrevious's Sort order rather than the base's newest-key-first.
        protected override List<ChannelTypeViewModel> OrderElements(IEnumerable<ChannelTypeViewModel> elements) => elements.ToList();
    }

    /// <summary>
    /// Holds its own copy of a ChannelType's values and keeps no reference to the model.
    /// </summary>
    public class ChannelTypeViewModel : Common.Core.ViewModel.BaseViewModel
    {
        private string _id;
        private string _name;
        private string _icon;
        private string _iconUrl;
        private int _sort;

        public string Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                SetPropertyChanged(ref _icon, value);
                // Icon also sets IconUrl, using "profile.png" when no icon is given.
                IconUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        public int Sort
        {
            get { return _sort; }
            set { SetPropertyChanged(ref _sort, value); }
        }

        private Command _openChannelsPage;

        /// <summary>
        /// Disabled while the view model is busy.
        /// </summary>
        public Command OpenChannelsPage => _openChannelsPage ?? (_openChannelsPage = new Command(openChannelsPage,() => IsNotBusy ));

        private void openChannelsPage()
        {
            // Handlers subscribe to this literal message name with this view model as the
            // argument.
            MessagingCenter.Send(ApplicationBase.Current, "OpenTypedChannels", this);
        }

        public ChannelTypeViewModel(ChannelType channelType)
        {
            Id = channelType.Id;
            Name = channelType.Name;
            // Assigning Icon rather than IconUrl lets the setter pick between the local fallback
            // and the content URL.
            Icon = channelType.Icon;
            Sort = channelType.Sort;
        }
    }
}
