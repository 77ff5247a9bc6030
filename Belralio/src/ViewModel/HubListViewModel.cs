using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Common.Core.Helpers;
using Common.Core.Tools.RequestHandling;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// A list of channels and hashtags, and the feed of the posts it gathers. Channels holds the
    /// channel tags and Tags the hashtag tags; both are sent together when the list is saved.
    /// </summary>
    public class HubListViewModel : HubFeedViewModel
    {
        public int Id { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        private string _info;
        public string Info
        {
            get { return _info; }
            set { SetPropertyChanged(ref _info, value); }
        }

        private string _iconUrl;
        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        /// <summary>
        /// "C" marks a list the user cannot edit.
        /// </summary>
        public string Source { get; set; }

        public string ConfigurationWidgetId { get; set; }

        public bool IsNotificationSubscribed { get; set; }

        public ObservableCollection<ListTag> Channels { get; set; }

        public ObservableCollection<ListTag> Tags { get; set; }

        private Command _removeCommand;
        /// <summary>
        /// Deletes the list on the server; the lists page drops the row on "ListRemoved".
        /// </summary>
        public Command RemoveCommand => _removeCommand ?? (_removeCommand = new Command(async () =>
        {
            var result = await ListRepository.Remove(Id);
            if (RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                return;
            MessagingCenter.Send(this, "ListRemoved");
        }));

        public HubListViewModel()
        {
        }

        public HubListViewModel(int id) : this()
        {
            Id = id;
        }

        public void SetModel(HubList list)
        {
            Id = list.Id;
            Name = list.Name;
            Title = list.Name;
            Info = list.Info;
            IconUrl = string.IsNullOrEmpty(list.Icon) ? "list.png" : list.Icon.GetContentFileUrl();
            Source = list.Source;
            ConfigurationWidgetId = list.ConfigurationWidgetId;
            IsNotificationSubscribed = list.IsNotificationSubscribed;
            var tags = list.Tags ?? new List<ListTag>();
            Channels = new ObservableCollection<ListTag>(tags.Where(tag => !string.IsNullOrEmpty(tag.ChannelCode)));
            Tags = new ObservableCollection<ListTag>(tags.Where(tag => string.IsNullOrEmpty(tag.ChannelCode)));
        }

        /// <summary>
        /// Flips whether new posts of the list are notified; the state stays when the server
        /// reports an error.
        /// </summary>
        public async Task ChangeNotificationsSubscriptionState()
        {
            var result = IsNotificationSubscribed
                ? await ListRepository.UnSubscribeNotifications(Id, Settings.CurrentChannelCode)
                : await ListRepository.SubscribeNotifications(Id, Settings.CurrentChannelCode);
            if (!RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                IsNotificationSubscribed = !IsNotificationSubscribed;
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            var result = await ListRepository.GetPreviousHubs(Id, dateTime, Settings.CurrentChannelCode, null);
            if (result.Hubs != null)
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Hubs.Count;
            return GetHubViewModels(result.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            var result = await ListRepository.GetNextHubs(Id, dateTime, Settings.CurrentChannelCode, null);
            return GetHubViewModels(result.Hubs);
        }
    }
}
