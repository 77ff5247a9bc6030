/*
 * Holds one message's fields as change-notifying properties, filled from a Message by SetModel.
 * Setting Icon also derives the picture address in IconUrl. Two lazily built commands post through
 * MessagingCenter: one from this view model for whatever page shows it, and one from the
 * application object that carries the sender's channel code.
 */
using System;
using Belralio.Model;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// One chat message or post comment.
    /// </summary>
    public class MessageViewModel : BaseViewModel, ITimeEntity
    {
        private string _id;
        public string Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

        private string _chatId;
        public string ChatId
        {
            get { return _chatId; }
            set { SetPropertyChanged(ref _chatId, value); }
        }

        private string _channelCode;
        public string ChannelCode
        {
            get { return _channelCode; }
            set { SetPropertyChanged(ref _channelCode, value); }
        }

        private string _channelName;
        public string ChannelName
        {
            get { return _channelName; }
            set { SetPropertyChanged(ref _channelName, value); }
        }

        private string _avatarColor;
        public string AvatarColor
        {
            get { return _avatarColor; }
            set { SetPropertyChanged(ref _avatarColor, value); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetPropertyChanged(ref _description, value); }
        }

        private string _iconUrl;
        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            // Every set also recomputes IconUrl, so a direct IconUrl assignment lasts only until
            // the next Icon set.
            set
            {
                SetPropertyChanged(ref _icon, value);
                // A null or empty icon gives the local "profile.png"; otherwise the icon code is
                // turned into a URL by GetContentFileUrl.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        private DateTime _timeStamp;
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { SetPropertyChanged(ref _timeStamp, value); }
        }

        /// <summary>
        /// Read-only mirror of TimeStamp.
        /// </summary>
        public DateTime Time => TimeStamp;

        /// <summary>
        /// Each command is built on its first read and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        private Command _itemTappedCommand;
        /// <summary>
        /// The page showing the message offers the actions on it (answer, delete).
        /// </summary>
        public Command ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand = new Command(() =>
        {
            // The sender is this view model and no argument is passed, so subscribers must listen
            // with MessageViewModel as the sender type.
            MessagingCenter.Send(this, "MessageTapped");
        }));

        private Command _openChannel;
        public Command OpenChannel => _openChannel ?? (_openChannel = new Command(() =>
        {
            // ChannelCode is read when the command runs, so it uses the value current at the tap,
            // not at creation.
            MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", ChannelCode);
        }));

        /// <summary>
        /// Leaves every property at its default so that SetModel can fill the object later.
        /// </summary>
        public MessageViewModel()
        {
        }

        public MessageViewModel(Message message)
        {
            // message must not be null, since SetModel reads its members directly.
            SetModel(message);
        }

        public void SetModel(Message message)
        {
            Id = message.Id;
            ChatId = message.ChatId;
            ChannelCode = message.ChannelCode;
            ChannelName = message.ChannelName;
            AvatarColor = message.AvatarColor;
            Description = message.Description;
            // This assignment also sets IconUrl through the Icon setter.
            Icon = message.Icon;
            TimeStamp = message.TimeStamp;
        }
    }
}
