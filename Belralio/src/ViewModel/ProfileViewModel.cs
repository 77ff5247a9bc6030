using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Common.Core;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The signed-in user's own channel: the channel card and feed plus the counters and actions
    /// only the owner has (favourites, notifications, workplace, avatar).
    /// </summary>
    public class ProfileViewModel : ChannelViewModel
    {
        public event Action OpenFavorites;

        public event Action OpenNotifications;

        private int _favoritesCount;
        public int FavoritesCount
        {
            get { return _favoritesCount; }
            set { SetPropertyChanged(ref _favoritesCount, value); }
        }

        private int _notificationsCount;
        public int NotificationsCount
        {
            get { return _notificationsCount; }
            set { SetPropertyChanged(ref _notificationsCount, value); }
        }

        private string _workplaceId;
        public string WorkplaceId
        {
            get { return _workplaceId; }
            set { SetPropertyChanged(ref _workplaceId, value); }
        }

        private Command _openFavoritesCommand;
        public Command OpenFavoritesCommand => _openFavoritesCommand ?? (_openFavoritesCommand = new Command(() => OpenFavorites?.Invoke()));

        private Command _openNotificationsCommand;
        public Command OpenNotificationsCommand => _openNotificationsCommand ?? (_openNotificationsCommand = new Command(() => OpenNotifications?.Invoke()));

        private Command _openWorkplace;
        /// <summary>
        /// The workplace is a widget shown in the in-app browser.
        /// </summary>
        public Command OpenWorkplace => _openWorkplace ?? (_openWorkplace = new Command(() =>
        {
            MessagingCenter.Send(ApplicationBase.Current, "OpenWidget", WorkplaceId);
        }));

        private Command _changeChannelIcon;
        /// <summary>
        /// The shell asks for a photo and hands it back through ChangeIconAsync.
        /// </summary>
        public Command ChangeChannelIcon => _changeChannelIcon ?? (_changeChannelIcon = new Command(() =>
        {
            MessagingCenter.Send(this, "ChangeChannelIconAction");
        }));

        public ProfileViewModel()
        {
            Title = BelralioResources.Profile;
        }

        public ProfileViewModel(string code) : base(code)
        {
            Title = BelralioResources.Profile;
        }

        public void SetUserModel(UserChannel userChannel)
        {
            SetModel(userChannel);
            Title = BelralioResources.Profile;
            FavoritesCount = userChannel.FavoritesCount;
            NotificationsCount = userChannel.NotificationsCount;
            WorkplaceId = userChannel.WorkplaceId;
        }

        /// <summary>
        /// Uploads the photo and makes it the avatar of the current channel. A cancelled pick
        /// (null) or a failed upload changes nothing.
        /// </summary>
        public async Task ChangeIconAsync(MediaFile file)
        {
            if (file == null) return;

            var fileName = await ProfileRepository.SendFile(file.Path);
            if (string.IsNullOrEmpty(fileName)) return;

            var result = await ProfileRepository.SetAvatar(fileName);
            if (result == null || !result.Success) return;

            Icon = result.ImageCode;
            Settings.CurrentChannel.Icon = result.ImageCode;
            UserDialogs.Instance.Toast(BelralioResources.ProfilePhotoSuccessfullyUpdated);
        }
    }
}
