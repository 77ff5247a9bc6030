/*
 * Represents one hub: its own fields, an optional source hub it was shared from, and its comment
 * thread, which is paged by time. Setting IsFavorite, IsRehubed, HasComments, Icon, SourceIcon or
 * SourceHub also fills the derived icon, colour and source fields the view binds to. SetHub copies
 * a repository hub and sets ChannelCode and SourceHub before IsRehubed reads them. Most commands
 * post MessagingCenter messages for navigation or sharing. Sending a comment shows it at once at
 * the top, then copies the server id and time onto it. Equality and hashing go by HubId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Xamarin.Forms;
using Common.Core;

namespace Belralio.ViewModel
{
    public class HubViewModel : TimelineViewModelBase<MessageViewModel>, ITimeEntity, IAwaitingMessageSender
    {
        #region Properties


        private string _hubId;

        public string HubId
        {
            get { return _hubId; }
            set { SetPropertyChanged(ref _hubId, value); }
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

        /// <summary>
        /// A plain auto property without change notification.
        /// </summary>
        public string AvatarColor { get; set; }
        public string SourceAvatarColor
        {
            get
            {
                // Returns null unless a source hub id is set; otherwise it reads AvatarColor from
                // SourceHub.
                return string.IsNullOrEmpty(SourceHubId) ? null : SourceHub.AvatarColor;
            }
        }

        private string _icon;

        public string Icon
        {
            get { return _icon; }
            set
            {
                SetPropertyChanged(ref _icon, value);
                // A null or empty icon falls back to the bundled profile.png; any other value goes
                // through GetContentFileUrl.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        /// <summary>
        /// Set only by the IsRehubed setter. While it is false, ChangeSharedStatus returns no
        /// command.
        /// </summary>
        public bool CanBeRehubed { get; set; }

        private string _channelName;

        public string ChannelName
        {
            get { return _channelName; }
            set { SetPropertyChanged(ref _channelName, value); }
        }

        private string _channelCode;

        public string ChannelCode
        {
            get { return _channelCode; }
            set { SetPropertyChanged(ref _channelCode, value); }
        }

        private DateTime _timeStamp;

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { SetPropertyChanged(ref _timeStamp, value); }
        }

        private string _hubType;

        public string HubType
        {
            get { return _hubType; }
            set { SetPropertyChanged(ref _hubType, value); }
        }

        private bool _isFavorite;

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                SetPropertyChanged(ref _isFavorite, value);
                // The icon and colour always switch together, so a bound view shows the favorite
                // image with the first colour and the plain image with the second.
                FavoriteIconSource = value ? "favorite.png" : "notfavorite.png";
                FavoriteColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878");
            }
        }

        private DateTime _favoriteTimeStamp;

        public DateTime FavoriteTimeStamp
        {
            get { return _favoriteTimeStamp; }
            set { SetPropertyChanged(ref _favoriteTimeStamp, value); }
        }

        /// <summary>
        /// Write-only: its only effect is to choose CommentsColor.
        /// </summary>
        public bool HasComments
        {
            set { CommentsColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878"); }
        }

        private bool _isRehubed;

        public bool IsRehubed
        {
            get { return _isRehubed; }
            set
            {
                // An un-rehubed hub that belongs to the current channel, or whose source hub does,
                // cannot be rehubed and gets the greyed share colour. For example, the channel's
                // own post with value false ends with CanBeRehubed false. A value of true always
                // takes the else branch. Channel codes are compared case-sensitively here.
                if (!value && (string.Equals(ChannelCode, Settings.CurrentChannelCode) ||
                    (SourceHub != null && string.Equals(SourceHub.ChannelCode, Settings.CurrentChannelCode))))
                {
                    CanBeRehubed = false;
                    ShareColor = Color.FromHex("#d0d0d0");
                }
                else
                {
                    CanBeRehubed = true;
                    ShareColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878");
                }

                SetPropertyChanged(ref _isRehubed, value);
                ShareIconSource = value ? "shared.png" : "share.png";
            }
        }


        private Hub _sourceHub;

        public Hub SourceHub
        {
            get { return _sourceHub; }
            set
            {
                // Null is ignored, so an earlier source hub and its copied fields stay in place.
                if (value == null) return;
                SetPropertyChanged(ref _sourceHub, value);
                SourceIcon = _sourceHub.Icon;
                SourceChannelCode = _sourceHub.ChannelCode;
                SourceChannelName = _sourceHub.ChannelName;
                SourceTimeStamp = _sourceHub.TimeStamp;
                SourceDescription = _sourceHub.Description;
                // SourceHubId is copied last; SourceAvatarColor and OpenSourceHubCommand test it
                // before reading SourceHub.
                SourceHubId = _sourceHub.Id;
            }
        }

        private string _subscibeButtonImage;

        public string SubscribeButtonImage
        {
            // Until a value is set, every read asks the channel factory for the current
            // subscription state.
            get { return _subscibeButtonImage ?? calculateSubscriptionButtonImage(); }
            set { SetPropertyChanged(ref _subscibeButtonImage, value); }
        }

        private FormattedString _context;

        public FormattedString Context
        {
            get
            {
                // Built once from ChannelName on the first read. Later ChannelName changes do not
                // rebuild it unless null is assigned. The setter raises no change notification.
                if (_context != null) return _context;
                var fontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                _context = new FormattedString();
                _context.Spans.Add(new Span { Text = ChannelName, FontSize = fontSize, FontAttributes = FontAttributes.Bold });
                _context.Spans.Add(new Span { Text = $" {BelralioResources.HasSharedHub}", FontSize = fontSize });

                return _context;
            }
            set
            {
                _context = value;
            }
        }

        public string SourceDescription
        {
            get { return _sourceDescription; }
            set { SetPropertyChanged(ref _sourceDescription, value); }
        }

        private string _sourceIconUrl;

        public string SourceIconUrl
        {
            get { return _sourceIconUrl; }
            set { SetPropertyChanged(ref _sourceIconUrl, value); }
        }

        private string _sourceIcon;
        private string _sourceDescription;
        private string _sourceChannelName;
        private string _sourceChannelCode;
        private string _sourceHubId;
        private DateTime _sourceTimeStamp;

        public string SourceIcon
        {
            get { return _sourceIcon; }
            set
            {
                SetPropertyChanged(ref _sourceIcon, value);
                // Uses the same profile.png fallback and content-URL conversion as Icon.
                SourceIconUrl = string.IsNullOrEmpty(_sourceIcon) ? "profile.png" : _sourceIcon.GetContentFileUrl();
            }
        }

        public string SourceChannelName
        {
            get { return _sourceChannelName; }
            set { SetPropertyChanged(ref _sourceChannelName, value); }
        }

        public string SourceChannelCode
        {
            get { return _sourceChannelCode; }
            set { SetPropertyChanged(ref _sourceChannelCode, value); }
        }

        public string SourceHubId
        {
            get { return _sourceHubId; }
            set { SetPropertyChanged(ref _sourceHubId, value); }
        }

        public DateTime SourceTimeStamp
        {
            get { return _sourceTimeStamp; }
            set { SetPropertyChanged(ref _sourceTimeStamp, value); }
        }


        private string _favoriteIconSource;

        public string FavoriteIconSource
        {
            // On tablets the getter hides the icon by returning null, whatever value is stored.
            get { return Device.Idiom == TargetIdiom.Tablet ? null : _favoriteIconSource; }
            set { SetPropertyChanged(ref _favoriteIconSource, value); }
        }

        private Color _favoriteColor;

        public Color FavoriteColor
        {
            get { return _favoriteColor; }
            set { SetPropertyChanged(ref _favoriteColor, value); }
        }

        private string _shareIconSource;

        public string ShareIconSource
        {
            get { return Device.Idiom == TargetIdiom.Tablet ? null : _shareIconSource; }
            set { SetPropertyChanged(ref _shareIconSource, value); }
        }

        private Color _shareColor;

        public Color ShareColor
        {
            get { return _shareColor; }
            set { SetPropertyChanged(ref _shareColor, value); }
        }

        private Color _commentsColor;

        public Color CommentsColor
        {
            get { return _commentsColor; }
            set { SetPropertyChanged(ref _commentsColor, value); }
        }

        /// <summary>
        /// Comments are keyed by the hub id, so a hub without an id loads and sends nothing.
        /// </summary>
        public string ChatId { get { return HubId; } }

        public string PlaceHolder { get { return BelralioResources.YourComment; } }

        private string _lastMessage;

        /// <summary>
        /// The view supplies this to hand over the typed text when SendCommand runs.
        /// </summary>
        public Func<string> OutGoingMessage;
        public Action<string> SetMessageText;

        public string LastMessage
        {
            get { return _lastMessage; }
            set { SetPropertyChanged(ref _lastMessage, value); }
        }

        private Command _sendCommand;

        public Command SendCommand
        {
            get
            {
                // When no text delegate is set, the text is null and SendMessage returns without
                // doing anything.
                return _sendCommand ?? (_sendCommand = new Command(() =>
                    {
                        var text = OutGoingMessage?.Invoke();
                        SendMessage(text);
                    }, () => !IsBusy));
            }
            set { SetPropertyChanged(ref _sendCommand, value); }
        }

        private DateTime _lastMessageTimeStamp;

        public DateTime LastMessageTimeStamp
        {
            get { return _lastMessageTimeStamp; }
            set { SetPropertyChanged(ref _lastMessageTimeStamp, value); }
        }

        public DateTime Time { get { return TimeStamp; } }
        public bool IsAwaitingMessageResult { get; set; }

        /// <summary>
        /// Callers cannot await this async void method. Blank text or a missing ChatId does
        /// nothing. The message is built from the current channel with the local time and inserted
        /// at index 0 before the server call, so it shows at once. The MessageSent notice also goes
        /// out before the send.
        /// </summary>
        public async void SendMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(ChatId)) return;
            using (new AwaitingMessageResult(this))
            {
                LastMessage = text;
                LastMessageTimeStamp = DateTime.Now;
                var channel = Settings.CurrentChannel;
                var message = new MessageViewModel
                {
                    ChannelCode = channel.Code,
                    ChannelName = channel.Name,
                    Description = text,
                    TimeStamp = LastMessageTimeStamp,
                    Icon = channel.Icon
                };
               Elements.Insert(0, message);
                MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "MessageSent");
                var result = await MessagesRepository.Send(Settings.CurrentChannelCode, ChatId, text);
                // On a null result or one without the message the local time and empty id remain
                // on the shown comment.
                if (result?.Message == null)
                    return;
                // The server's time and id replace the local values on the comment that is already
                // displayed.
                message.TimeStamp = result.Message.TimeStamp;
                message.Id = result.Message.Id;
            }
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadPrevious(DateTime dateTime)
        {
            // Without a chat id the result is empty and HasMoreData is left unchanged.
            if (string.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            var result = await MessagesRepository.GetPrevious(Settings.CurrentChannelCode, ChatId, dateTime);
            if (result.Messages != null)
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Messages.Count;
            return GetMessageViewModels(result.Messages);
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadNext(DateTime dateTime)
        {
            if (string.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            var result = await MessagesRepository.GetNext(Settings.CurrentChannelCode, ChatId, dateTime);
            return GetMessageViewModels(result.Messages);
        }

        protected IEnumerable<MessageViewModel> GetMessageViewModels(IEnumerable<Message> messages)
        {
            // A null message list yields an empty list rather than null.
            return messages != null
                ? messages.Select(message => new MessageViewModel(message)).ToList()
                : new List<MessageViewModel>();
        }

        private Command _openChannelCommand;

        public Command OpenChannelCommand
        {
            get
            {
                return _openChannelCommand ?? (_openChannelCommand = new Command(() =>
                    {

                        // Posts the hub's own channel code for whoever handles OpenChannelAction.
                        MessagingCenter.Send<ApplicationBase, string>(ApplicationBase.Current, "OpenChannelAction", ChannelCode);
                    }));
            }
        }

        private Command _openSourceChannelCommand;

        public Command OpenSourceChannelCommand
        {
            get
            {
                return _openSourceChannelCommand ?? (_openSourceChannelCommand = new Command(() =>
                {
                    // Nothing is posted without a source channel. The code posted is
                    // SourceHub.ChannelCode, the same value the SourceHub setter copied into
                    // SourceChannelCode.
                    if (String.IsNullOrEmpty(SourceChannelCode))
                    {
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OpenSourceChannelCommand.ChangeCanExecute();

                        MessagingCenter.Send<ApplicationBase, string>(ApplicationBase.Current, "OpenChannelAction", SourceHub.ChannelCode);
                        OpenSourceChannelCommand.ChangeCanExecute();
                    });
                }));
            }
        }

        private Command _openHubCommand;

        public Command OpenHubCommand
        {
            get
            {
                return _openHubCommand ?? (_openHubCommand = new Command(() =>
                {
                    // Posts OpenHubAction with this hub's id on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OpenHubCommand.ChangeCanExecute();
                        MessagingCenter.Send<ApplicationBase, string>(ApplicationBase.Current, "OpenHubAction", HubId);
                        OpenHubCommand.ChangeCanExecute();
                    });
                }));
            }
        }

        private Command _openSourceHubCommand;

        public Command OpenSourceHubCommand
        {
            get
            {
                return _openSourceHubCommand ?? (_openSourceHubCommand = new Command(() =>
                {
                    // A missing SourceHubId means no source hub was set, so SourceHub.Id is read
                    // only when one exists.
                    if (String.IsNullOrEmpty(SourceHubId))
                    {
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OpenSourceHubCommand.ChangeCanExecute();

                        MessagingCenter.Send<ApplicationBase, string>(ApplicationBase.Current, "OpenHubAction", SourceHub.Id);
                        OpenSourceHubCommand.ChangeCanExecute();
                    });
                }));
            }
        }

        private Command _changeFavoriteStatus;

        public Command ChangeFavoriteStatus
        {
            get
            {
                return _changeFavoriteStatus ?? (_changeFavoriteStatus = new Command(async () =>
                {
                    // The state flips and the profile's FavoritesCount moves by one before the
                    // repository call, so the view updates at once. FavoriteTimeStamp is set to
                    // now only after adding, which makes the hub the newest entry for the
                    // favorites feed.
                    IsFavorite = !IsFavorite;
                    var channelViewModel =
                        DependencyService.Get<IProfileViewModelFactory>().GetViewModel(Settings.CurrentChannelCode);
                    channelViewModel.FavoritesCount += IsFavorite ? 1 : -1;
                    await (IsFavorite
                        ? HubsRepository.AddToFavorites(Settings.CurrentChannelCode, HubId)
                        : HubsRepository.RemoveFromFavorites(Settings.CurrentChannelCode, HubId));
                    if (IsFavorite) FavoriteTimeStamp = DateTime.Now;
                }));
            }
        }

        private Command _changeSharedStatus;

        public Command ChangeSharedStatus
        {
            get
            {
                // While the hub cannot be rehubed, the getter returns null, so a bound control has
                // no command.
                if (!CanBeRehubed) return null;
                return _changeSharedStatus ?? (_changeSharedStatus = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A rehubed hub posts UnshareAction; otherwise it posts
                            // ChooseShareAction. Both carry this view model as the payload.
                            MessagingCenter.Send<ApplicationBase, HubViewModel>(ApplicationBase.Current,
                                IsRehubed ? "UnshareAction" : "ChooseShareAction", this);

                        });

                    }));
            }
        }

        /// <summary>
        /// Read from the current channel on every access, with no change notification.
        /// </summary>
        public bool CanPost { get { return Settings.CurrentChannel.CanPost; } }

        private bool _isDecriptionVisible = true;

        public bool IsDecriptionVisible
        {
            get { return _isDecriptionVisible; }
            set { SetPropertyChanged(ref _isDecriptionVisible, value); }
        }
        #endregion

        #region Functions

        private string calculateSubscriptionButtonImage()
        {
            // Unsubscribed channels get schannel.png and subscribed ones unschannel.png.
            return !DependencyService.Get<IChannelViewModelFactory>().GetViewModel(ChannelCode).IsSubscripted
                ? "schannel.png"
                : "unschannel.png";
        }

        #endregion

        public HubViewModel()
        {
            Title = BelralioResources.Hub;
        }

        public HubViewModel(string hubId)
            : this()
        {
            HubId = hubId;
        }

        public async Task LoadHubDetails()
        {
            if (string.IsNullOrEmpty(HubId)) return;
            // Without a HubId nothing is fetched. The fetched details pass through SetHub, which
            // refills every field.
            SetHub(await HubsRepository.GetHubDetails(Settings.CurrentChannelCode, HubId));
        }

        public void SetHub(IHub hub)
        {
            // ChannelCode and SourceHub are assigned before IsRehubed because its setter reads
            // both to decide CanBeRehubed and ShareColor. The Icon and IsFavorite setters fill
            // their derived fields as they go.
            HubId = hub.Id;
            Icon = hub.Icon;
            AvatarColor = hub.AvatarColor;
            ChannelCode = hub.ChannelCode;
            ChannelName = hub.ChannelName;
            TimeStamp = hub.TimeStamp;
            Description = hub.Description;
            IsFavorite = hub.IsFavorite;
            SourceHub = hub.SourceHub;
            IsRehubed = hub.IsRehubed;
            HubType = hub.HubType;
            FavoriteTimeStamp = hub.FavoriteTimeStamp;
            HasComments = hub.HasComments;
        }

        public override bool Equals(object @object)
        {
            // Two instances with the same HubId are equal; HubFeedViewModel's Remove depends on
            // this. The hash also comes from HubId, keeping it consistent with Equals.
            var hub = @object as HubViewModel;
            return hub != null && hub.HubId == HubId;
        }

        public override int GetHashCode()
        {
            return HubId.GetHashCode();
        }
    }
}
