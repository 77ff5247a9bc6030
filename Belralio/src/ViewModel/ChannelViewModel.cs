/*
 * A view model for one channel's profile and hub feed. SetModel or LoadDetails fills it from a
 * Channel model, and several property setters recompute derived display values. Commands send
 * MessagingCenter messages for navigation, start calls, SMS, email or Skype, and toggle
 * subscription state through ChannelsRepository. Subscription and notification changes update
 * local state only after RequestHandler reports no error. The feed methods page hubs for this
 * channel via HubsRepository, and LoadPrevious sets HasMoreData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belralio.Model;
using Xamarin.Forms;
using Belralio.Repository;
using Belralio.Resources;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Common.Core.Interfaces;
using Acr.UserDialogs;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Plugin.Messaging;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Throughout, Settings.CurrentChannelCode is the acting channel and Code is the channel this
    /// view model shows.
    /// </summary>
    public class ChannelViewModel : HubFeedViewModel
    {
        private Command _openChannelCommand;
        public new Command OpenChannelCommand => _openChannelCommand ?? (_openChannelCommand = new Command(async () =>
        {
            if (IsBot && HubsQt == 0) // Если HubsQt==0 значит чата нет, тогда создадим новый чат и перейдем на него
            {
                 var result = await ChatRepository.CreateChat(Settings.CurrentChannelCode, string.Empty, new List<string> {Code.Replace("@", string.Empty)}, true);
                if (result == null || !result.Success)
                {
                    MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", Code);
                }
                else
                {
                    MessagingCenter.Send(new ChatViewModel(result.Chat), "OpenChatAction");
                }
            }
            else
            {
                MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", Code);
            }
        }));

        /// <summary>
        /// True when Code does not match the acting channel's code under CompareEx, for example to
        /// keep actions from targeting your own channel.
        /// </summary>
        public bool IsNotCurrentChannel => !Text.CompareEx(Code, Settings.CurrentChannelCode);

        private string _code;
        public string Code
        {
            get { return _code; }
            set { SetPropertyChanged(ref _code, value); }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetPropertyChanged(ref _description, value); }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        private bool _isSubscripted;
        /// <summary>
        /// Every assignment re-runs calcSubscribeProperties. Setting it to false therefore also
        /// forces IsNotificationSubscribed to false.
        /// </summary>
        public bool IsSubscripted
        {
            get { return _isSubscripted; }
            set
            {
                SetPropertyChanged(ref _isSubscripted, value);
                calcSubscribeProperties();
            }
        }

        private string _avatarColor;
        public string AvatarColor
        {
            get { return _avatarColor; }
            set { SetPropertyChanged(ref _avatarColor, value); }
        }

        private bool _isBot;
        public bool IsBot
        {
            get { return _isBot; }
            set { SetPropertyChanged(ref _isBot, value); }
        }

        private bool _messaging;
        public bool Messaging
        {
            get { return _messaging; }
            set { SetPropertyChanged(ref _messaging, value); }
        }

        private bool _isNotificationSubscribed;
        /// <summary>
        /// Every assignment recomputes SubscribeNotificationsButtonText.
        /// </summary>
        public bool IsNotificationSubscribed
        {
            get { return _isNotificationSubscribed; }
            set
            {
                SetPropertyChanged(ref _isNotificationSubscribed, value);
                calcSubscribeNotificationsProperties();
            }
        }

        private string _iconUrl;
        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        private string _icon;
        /// <summary>
        /// Also derives IconUrl. Null or empty falls back to the bundled "profile.png", and
        /// anything else is resolved with GetContentFileUrl.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set
            {
                SetPropertyChanged(ref _icon, value);
                IconUrl = string.IsNullOrEmpty(_icon)? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        private int _followersQt;
        public int FollowersQt
        {
            get { return _followersQt; }
            set { SetPropertyChanged(ref _followersQt, value); }
        }

        private int _followingQt;

        public int FollowingQt
        {
            get { return _followingQt; }
            set { SetPropertyChanged(ref _followingQt, value); }
        }

        private int _hubsQt;
        /// <summary>
        /// OpenChannelCommand reads this to decide whether a bot still needs a chat.
        /// </summary>
        public int HubsQt
        {
            get { return _hubsQt; }
            set { SetPropertyChanged(ref _hubsQt, value); }
        }

        private Command _openFollowingCommand;
        /// <summary>
        /// Sent on the main thread with the application as sender and Code as payload. Subscribers
        /// to "OpenFollowingAction" must listen on ApplicationBase.
        /// </summary>
        public Command OpenFollowingCommand => _openFollowingCommand
                                               ?? (_openFollowingCommand = new Command(() =>
                                               {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                       {
                                                           MessagingCenter.Send(ApplicationBase.Current, "OpenFollowingAction", Code);
                                                       });
                                               }));

        private Command _phoneCallCommand;
        /// <summary>
        /// Dials only when the device reports it can. The number comes from SetModel and is null
        /// before it runs.
        /// </summary>
        public Command PhoneCallCommand => _phoneCallCommand
                                            ?? (_phoneCallCommand = new Command(() =>
                                            {
                                                if (CrossMessaging.Current.PhoneDialer.CanMakePhoneCall)
                                                    CrossMessaging.Current.PhoneDialer.MakePhoneCall(_mobileNumber);
                                            }));

        /// <summary>
        /// These auto-properties raise no change notification and are assigned only in SetModel.
        /// Views therefore need to read them after SetModel has run.
        /// </summary>
        public bool HasPhone { get; set; }
        public bool HasSkype { get; set; }
        public bool HasEmail { get; set; }
        public bool HasTelephoneIcons { get; set; }

        private Command _phoneMessageCommand;
        public Command PhoneMessageCommand => _phoneMessageCommand
                                              ?? (_phoneMessageCommand = new Command(() =>
                                              {
                                                  if (CrossMessaging.Current.SmsMessenger.CanSendSms)
                                                      CrossMessaging.Current.SmsMessenger.SendSms(_mobileNumber);
                                              }));
        private Command _emailMessageCommand;
        public Command EmailMessageCommand => _emailMessageCommand
                                              ?? (_emailMessageCommand = new Command(() =>
                                              {
                                                  if (CrossMessaging.Current.EmailMessenger.CanSendEmail)
                                                      CrossMessaging.Current.EmailMessenger.SendEmail(_email);
                                              }));

        private Command _skypeCallCommand;
        public Command SkypeCallCommand => _skypeCallCommand
                                            ?? (_skypeCallCommand = new Command(() =>
                                            {
                                                // Unlike the other contact commands, this one has no
                                                // capability check.
                                                SkypeService.CallSkype(_skype);
                                            }));

        /// <summary>
        /// Contact details are held privately and filled only by SetModel; the Has* flags expose
        /// whether each is present.
        /// </summary>
        string _mobileNumber;
        string _email;
        string _skype;

        private Command _openFollowersCommand;
        public Command OpenFollowersCommand => _openFollowersCommand
                                               ?? (_openFollowersCommand = new Command(() =>
                                               {
                                                   Device.BeginInvokeOnMainThread(() =>
                                                   {
                                                       MessagingCenter.Send(ApplicationBase.Current, "OpenFollowersAction", Code);
                                                   });
                                               }));

        private string _subscribeNotificationsButtonText;
        public string SubscribeNotificationsButtonText
        {
            get { return _subscribeNotificationsButtonText; }
            set { SetPropertyChanged(ref _subscribeNotificationsButtonText, value); }
        }
      
        private string _subscribeButtonImage;
        public string SubscribeButtonImage
        {
            get { return _subscribeButtonImage; }
            set { SetPropertyChanged(ref _subscribeButtonImage, value); }
        }

        private string _subscribeButtonText;
        public string SubscribeButtonText
        {
            get { return _subscribeButtonText; }
            set { SetPropertyChanged(ref _subscribeButtonText, value); }
        }

        private Color _subscribeButtonColor;
        public Color SubscribeButtonColor
        {
            get { return _subscribeButtonColor; }
            set { SetPropertyChanged(ref _subscribeButtonColor, value); }
        }

        private Color _subscribeShortButtonColor;
        public Color SubscribeShortButtonColor
        {
            get { return _subscribeShortButtonColor; }
            set { SetPropertyChanged(ref _subscribeShortButtonColor, value); }
        }

        private Color _subscribeShortButtonBorderColor;
        public Color SubscribeShortButtonBorderColor
        {
            get { return _subscribeShortButtonBorderColor; }
            set { SetPropertyChanged(ref _subscribeShortButtonBorderColor, value); }
        }

        private Color _subscribeButtonTextColor;
        public Color SubscribeButtonTextColor
        {
            get { return _subscribeButtonTextColor; }
            set { SetPropertyChanged(ref _subscribeButtonTextColor, value); }
        }

        /// <summary>
        /// Switches the subscribe button between two fixed visual states. On iOS the short button's
        /// border is transparent in both states. The unsubscribed branch also clears
        /// IsNotificationSubscribed, so notifications never show as on for an unsubscribed channel.
        /// </summary>
        void calcSubscribeProperties()
        {
            if (IsSubscripted)
            {
                SubscribeButtonText = BelralioResources.UnSubscribe;
                SubscribeButtonColor = Color.FromHex("#E4E7EB");
                SubscribeButtonTextColor = Color.FromHex("#65676A");
                SubscribeButtonImage = "unschannel.png";
                SubscribeShortButtonColor = Color.FromHex("#4774a8");
                SubscribeShortButtonBorderColor = Device.RuntimePlatform == Device.iOS ? Color.Transparent : Color.FromHex("#4774a8");
            }
            else
            {
                SubscribeButtonText = BelralioResources.Subscribe;
                SubscribeButtonColor = Color.FromHex("#5b86b6");
                SubscribeButtonTextColor = Color.FromHex("#FFFFFF");
                IsNotificationSubscribed = false;
                SubscribeButtonImage = "schannel.png";
                SubscribeShortButtonColor = Color.Transparent;
                SubscribeShortButtonBorderColor = Device.RuntimePlatform == Device.iOS ? Color.Transparent : Color.FromHex("#4774a8");
            }
        }

        void calcSubscribeNotificationsProperties()
        {
            SubscribeNotificationsButtonText = IsNotificationSubscribed ? BelralioResources.NotifyOnNewHubs : BelralioResources.NotNotifyOnNewHubs;
        }

        private Command _changeSubscriptionState;
        /// <summary>
        /// Asks for confirmation only when unsubscribing. Subscribing goes straight to the request.
        /// </summary>
        public Command ChangeSubscriptionState => _changeSubscriptionState
                          ?? (_changeSubscriptionState = new Command(async () =>
                          {
                              var answerIsYes = true;
                              if (IsSubscripted)
                              {
                                  answerIsYes = await UserDialogs.Instance.ConfirmAsync(BelralioResources.UnsubscribeConfirmMessage, 
                                      BelralioResources.UnsubscribeTitle, 
                                      BelralioResources.Yes, 
                                      BelralioResources.Cancel);
                              }
                              if (answerIsYes)
                              {
                                  await changeSubscriptionState();
                              }
                          }));

        /// <summary>
        /// Picks Subscribe or UnSubscribe from the current state and shows a loading dialog during
        /// the call. On a handled error it returns without changing any local state. Otherwise it
        /// flips the state, adjusts the follower count and broadcasts "SubscriptionsChanged" with
        /// this view model as sender.
        /// </summary>
        async Task<bool> changeSubscriptionState()
        {
            var ourChannelCode = Settings.CurrentChannelCode;
            var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
            var result = IsSubscripted ? await ChannelsRepository.UnSubscribe(ourChannelCode, Code) :
                await ChannelsRepository.Subscribe(ourChannelCode, Code);
            loading.Hide();
            //Тут обязательно нужно ловить и обрабатывать ошибки.
            var r = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError;
            // When RequestHandler reports an error, IsSubscripted and FollowersQt keep their old
            // values.
            if (r) return result.Success;

            // The flip must come first so the next line uses the new state. For example, with 10
            // followers, a successful subscribe sets IsSubscripted to true and FollowersQt to 11.
            IsSubscripted = !IsSubscripted;
            FollowersQt += IsSubscripted ? 1 : -1;
            MessagingCenter.Send(this, "SubscriptionsChanged");
            return result.Success;
        }

        /// <summary>
        /// Same request pattern as changeSubscriptionState, but without a confirmation dialog,
        /// follower count or broadcast. The flag toggles only when RequestHandler reports no error.
        /// </summary>
        public async Task<bool> ChangeNotificationsSubscriptionState()
        {
            var ourChannelCode = Settings.CurrentChannelCode;
            var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
            var result = IsNotificationSubscribed ? await ChannelsRepository.UnSubscribeNotifications(ourChannelCode, Code) :
                await ChannelsRepository.SubscribeNotifications(ourChannelCode, Code);
            loading.Hide();

            //Тут обязательно нужно ловить и обрабатывать ошибки.
            var r = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError;
            if (!r)
                IsNotificationSubscribed = !IsNotificationSubscribed;
            return result.Success;
        }

        public ChannelViewModel()
        {
            Title = BelralioResources.Channel;
        }

        /// <summary>
        /// Resets HasMoreData to true before reloading. LoadPrevious may then set it back to false,
        /// and ResetElements replaces the current list.
        /// </summary>
        public async Task ReReadFeed(DateTime timeStamp)
        {
            HasMoreData = true;
            ResetElements(await LoadPrevious(timeStamp));
        }

        public ChannelViewModel(string code) : this()
        {
            Title = BelralioResources.Channel;
            // Codes are stored lowercase; a null code stays null.
            Code = code?.ToLower();
        }

        /// <summary>
        /// Overwrites every field from the model. Order matters: IsSubscripted is set before
        /// IsNotificationSubscribed, because setting IsSubscripted to false clears the notification
        /// flag, and the later assignment restores the server's value.
        /// </summary>
        public void SetModel(Channel channel)
        {
            Code = channel.Code?.ToLower();
            Icon = channel.Icon;
            Name = channel.Name;
            Description = channel.Description;
            HubsQt = channel.HubCount;
            FollowersQt = channel.Followers;

            _skype = channel.Skype;
            _mobileNumber = channel.Mobile;
            _email = channel.Email;
            HasPhone = !string.IsNullOrEmpty(_mobileNumber);
            HasEmail = !string.IsNullOrEmpty(_email);
            HasSkype = !string.IsNullOrEmpty(_skype);

            AvatarColor = channel.AvatarColor;
            FollowingQt = channel.Following;
            IsSubscripted = channel.IsSubscripted;
            IsNotificationSubscribed = channel.IsNotificationSubscribed;
            IsBot = channel.IsBot;
            Messaging = channel.Messaging;

            // Needs IsBot to be assigned already. The result is false on UWP, for bots, and when
            // no phone, email or Skype value is present.
            HasTelephoneIcons = Device.RuntimePlatform != Device.UWP && !IsBot && (HasEmail || HasPhone || HasSkype);
        }

        /// <summary>
        /// Does nothing when Code is null or empty. Otherwise it fetches details as seen by the
        /// acting channel and applies them through SetModel.
        /// </summary>
        public async Task LoadDetails()
        {
            if (string.IsNullOrEmpty(Code))
            {
                return;
            }

            var details = await ChannelsRepository.GetChannelDetails(Settings.CurrentChannel.Code, Code);
            SetModel(details);
        }

        /// <summary>
        /// HasMoreData stays true when the server reports no page size or returns a full page. For
        /// example, PageSize 20 with 20 hubs keeps it true, while 7 hubs sets it false. If Hubs is
        /// null, HasMoreData is left unchanged.
        /// </summary>
        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            var hubs = await HubsRepository.ChannelGetPrevious(Settings.CurrentChannel.Code, Code, dateTime);
            if (hubs.Hubs != null)
                HasMoreData = hubs.PageSize == 0 || hubs.PageSize == hubs.Hubs.Count;
            return GetHubViewModels(hubs.Hubs);
        }

        /// <summary>
        /// Loads newer hubs and leaves HasMoreData unchanged.
        /// </summary>
        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            var hubs = await HubsRepository.ChannelGetNext(Settings.CurrentChannel.Code, Code, dateTime);
            return GetHubViewModels(hubs.Hubs);
        }
    }
}
