/*
 * Backs a single chat screen: it holds the chat's header data, sends typed, scanned or button
 * input, and sets which input sections are shown. A sent message goes through SendMessage, which
 * checks it against the stored command result, adds it locally, and passes it to send. send routes
 * it to a plain send or, when a bot is a member, to a bot command call. A bot reply's command
 * result then goes to ProcessCommandState, which sets the section and button flags and the
 * keyboard and stores the result for checking the next input. The view is driven through
 * MessagingCenter messages, mainly scroll requests, and through the OutGoingMessage and
 * SetMessageText delegates it supplies.
 */
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Model.Messanger;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class ChatViewModel : ReversedTimelineViewModelBase<MessageViewModel>, ITimeEntity, IAwaitingMessageSender
    {
        public bool IsSignalR { get; set; }
        public bool IsAwaitingMessageResult { get; set; }
        private bool _isMessageAnswerSwitcherVisible;

        /// <summary>
        /// Fixed at 3 for every chat, in whatever unit the base timeline reads it.
        /// </summary>
        public override int SyncInterval { get { return 3; } }

        public bool IsMessageAnswerSwitcherVisible
        {
            get { return _isMessageAnswerSwitcherVisible; }
            set { SetPropertyChanged(ref _isMessageAnswerSwitcherVisible, value); }
        }

        private Keyboard _keyboard;
        public Keyboard Keyboard
        {
            get { return _keyboard; }
            set { SetPropertyChanged(ref _keyboard, value); }
        }

        private string _chatId;
        public string ChatId
        {
            get { return _chatId; }
            set { SetPropertyChanged(ref _chatId, value); }
        }

        private string _theme;
        public string Theme
        {
            get { return _theme; }
            set { SetPropertyChanged(ref _theme, value); }
        }

        private string _placeHolder;
        public string PlaceHolder
        {
            // An unset or whitespace placeholder falls back to the localized message prompt, so
            // the input always shows some hint.
            get { return string.IsNullOrWhiteSpace(_placeHolder) ? BelralioResources.Message : _placeHolder; }
            set { SetPropertyChanged(ref _placeHolder, value); }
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
            set
            {
                // Setting Icon also recomputes IconUrl: null or empty gives the bundled
                // "profile.png", anything else is resolved through GetContentFileUrl.
                SetPropertyChanged(ref _icon, value);
                IconUrl = string.IsNullOrEmpty(_icon)
                    ? "profile.png"
                    : _icon.GetContentFileUrl();
            }
        }

        private string _lastMessageText;
        public string LastMessageText
        {
            get { return _lastMessageText; }
            // The value is stored after ToText conversion, so the getter returns the converted
            // text rather than the argument.
            set { SetPropertyChanged(ref _lastMessageText, value.ToText()); }
        }

        /// <summary>
        /// Delegates supplied by the view: SendCommand reads the input text through
        /// OutGoingMessage, and CommandSectionCommand writes "/" into the input through
        /// SetMessageText.
        /// </summary>
        public Func<string> OutGoingMessage;
        public Action<string> SetMessageText;

        /// <summary>
        /// Set by ProcessCommandState and read by checkForTypeCorrectness, so the last command
        /// result decides which input the next SendMessage accepts.
        /// </summary>
        private CommandRequestResult _commandResult;

        private Command _sendCommand;
        public Command SendCommand
        {
            get
            {
                return _sendCommand ?? (_sendCommand = new Command(() =>
                {
                    // A missing delegate yields null, which SendMessage drops at its first check.
                    var text = OutGoingMessage?.Invoke();
                    SendMessage(text);
                }));
            }
            set { SetPropertyChanged(ref _sendCommand, value); }
        }

        private Command _checkForDelete;
        public Command CheckForDelete
        {
            get
            {
                return _checkForDelete ?? (_checkForDelete = new Command(
                    async () =>
                    {
                        // Only a Yes answer sends "DeleteChat"; the deletion itself is done by
                        // whoever subscribes to that message.
                        if (await
                            UserDialogs.Instance.ConfirmAsync(BelralioResources.ConfirmDeleteDialog, BelralioResources.DeleteDialog, BelralioResources.Yes, BelralioResources.No))
                        {
                            MessagingCenter.Send(this, "DeleteChat");
                        }
                    }));
            }
            set
            {
                SetPropertyChanged(ref _checkForDelete, value);
            }
        }

        private Command _barcodeCommand;
        public Command BarcodeCommand
        {
            get
            {
                return _barcodeCommand ?? (_barcodeCommand = new Command(() =>
                {
                    // Asks the application to scan and passes a callback; an empty or null scan
                    // result is ignored, anything else is sent like typed text.
                    MessagingCenter.Send<ApplicationBase, Action<string>>(ApplicationBase.Current, "ScanBarcode",
                        result =>
                        {
                            if (!string.IsNullOrEmpty(result))
                            {
                                SendMessage(result);
                            }
                        });
                }));
            }
        }

        private Command _barcodeSectionCommand;
        public Command BarcodeSectionCommand
        {
            get
            {
                return _barcodeSectionCommand ?? (_barcodeSectionCommand = new Command(() =>
                {
                    // Shows the barcode section over the keyboard area and hides the buttons
                    // section.
                    IsKeyboardSectionVisible = true;
                    IsButtonsSectionVisible = false;
                    IsBarcodeSectionVisible = true;

                    // Returning false makes the half-second timer fire once, so the scroll request
                    // comes after the visibility change rather than with it.
                    Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                    {
                        MessagingCenter.Send(this, "ScrollChatToBottom");
                        return false;
                    });
                }));
            }
        }

        private Command _keyboardSectionCommand;
        public Command KeyboardSectionCommand
        {
            get
            {
                return _keyboardSectionCommand ?? (_keyboardSectionCommand = new Command(() =>
                {
                    IsKeyboardSectionVisible = true;
                    IsButtonsSectionVisible = false;
                    IsBarcodeSectionVisible = false;
                }));
            }
        }

        private Command _commandSectionCommand;
        public Command CommandSectionCommand
        {
            get
            {
                return _commandSectionCommand ?? (_commandSectionCommand = new Command(() =>
                {
                    IsKeyboardSectionVisible = true;
                    IsButtonsSectionVisible = false;
                    IsBarcodeSectionVisible = false;

                    // Puts "/" in the input so the finished text is treated as a slash command by
                    // send.
                    SetMessageText("/");
                }));
            }
        }

        private Command _buttonsSectionCommand;
        public Command ButtonsSectionCommand
        {
            get
            {
                return _buttonsSectionCommand ?? (_buttonsSectionCommand = new Command(() =>
                {
                    // Same pattern as the barcode section but with the buttons section shown,
                    // followed by a single delayed scroll.
                    IsKeyboardSectionVisible = true;
                    IsButtonsSectionVisible = true;
                    IsBarcodeSectionVisible = false;

                    Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                    {
                        MessagingCenter.Send(this, "ScrollChatToBottom");
                        return false;
                    });
                }));
            }
        }

        /// <summary>
        /// The section flags are set by the section commands and by ProcessCommandState; the
        /// matching button flags further down are set only by ProcessCommandState, always together
        /// with their section.
        /// </summary>
        private bool _isBarcodeSectionVisible;
        public bool IsBarcodeSectionVisible
        {
            get { return _isBarcodeSectionVisible; }
            set { SetPropertyChanged(ref _isBarcodeSectionVisible, value); }
        }

        private bool _isButtonsSectionVisible;
        public bool IsButtonsSectionVisible
        {
            get { return _isButtonsSectionVisible; }
            set { SetPropertyChanged(ref _isButtonsSectionVisible, value); }
        }

        private bool _isCommandButtonsSectionVisible;
        public bool IsCommandButtonsSectionVisible
        {
            get { return _isCommandButtonsSectionVisible; }
            set { SetPropertyChanged(ref _isCommandButtonsSectionVisible, value); }
        }

        private bool _isCommandSectionVisible;
        public bool IsCommandSectionVisible
        {
            get { return _isCommandSectionVisible; }
            set { SetPropertyChanged(ref _isCommandSectionVisible, value); }
        }

        private bool _isKeyboardSectionVisible;
        public bool IsKeyboardSectionVisible
        {
            get { return _isKeyboardSectionVisible; }
            set { SetPropertyChanged(ref _isKeyboardSectionVisible, value); }
        }

        private bool _isBarcodeButtonVisible;
        public bool IsBarcodeButtonVisible
        {
            get { return _isBarcodeButtonVisible; }
            set { SetPropertyChanged(ref _isBarcodeButtonVisible, value); }
        }

        private bool _isButtonsButtonVisible;
        public bool IsButtonsButtonVisible
        {
            get { return _isButtonsButtonVisible; }
            set { SetPropertyChanged(ref _isButtonsButtonVisible, value); }
        }

        private bool _isCommandButtonVisible;
        public bool IsCommandButtonVisible
        {
            get { return _isCommandButtonVisible; }
            set { SetPropertyChanged(ref _isCommandButtonVisible, value); }
        }

        private bool _isKeyboardButtonVisible;
        public bool IsKeyboardButtonVisible
        {
            get { return _isKeyboardButtonVisible; }
            set { SetPropertyChanged(ref _isKeyboardButtonVisible, value); }
        }

        private DateTime _lastMessageTimeStamp;
        public DateTime LastMessageTimeStamp
        {
            get { return _lastMessageTimeStamp; }
            set { SetPropertyChanged(ref _lastMessageTimeStamp, value); }
        }

        private string _initiatorChannelCode;
        public string InitiatorChannelCode
        {
            get { return _initiatorChannelCode; }
            set { SetPropertyChanged(ref _initiatorChannelCode, value); }
        }

        private bool _isDialog;
        public bool IsDialog
        {
            get { return _isDialog; }
            set { SetPropertyChanged(ref _isDialog, value); }
        }

        private bool _isNotificationSubscribed;
        public bool IsNotificationSubscribed
        {
            get { return _isNotificationSubscribed; }
            // Each assignment calls the repository, even when the value does not change, using the
            // current channel code and ChatId.
            set
            {
                SetPropertyChanged(ref _isNotificationSubscribed, value);

                if (value)
                {
                    ChatRepository.SubscribeNotifications(Settings.CurrentChannelCode, ChatId);
                }
                else
                {
                    ChatRepository.UnSubscribeNotifications(Settings.CurrentChannelCode, ChatId);
                }
            }
        }

        private Command _openChatCommand;
        public Command OpenChatCommand
        {
            get
            {
                return _openChatCommand ?? (_openChatCommand = new Command(() =>
                {
                    MessagingCenter.Send(this, "OpenChatAction");
                }));
            }
        }

        /// <summary>
        /// Exposes the last message time as this chat's time for ordering.
        /// </summary>
        public DateTime Time
        {
            get { return LastMessageTimeStamp; }
        }


        public ChatViewModel()
        {
            // Starts with the default keyboard; ProcessCommandState may later switch it to
            // numeric.
            Title = BelralioResources.Chat;
            Keyboard = Keyboard.Default;
        }

        public ChatViewModel(Chat chat) : this()
        {
            ChatId = chat.Id;
            Theme = chat.Theme;
            Icon = chat.Icon;
            LastMessageText = chat.LastMessage;
            // Set after LastMessageText so an empty last message turns HasMessages false, which
            // replaces the text with the "no messages" resource.
            HasMessages = !string.IsNullOrEmpty(LastMessageText);
            LastMessageTimeStamp = chat.LastMessageTimeStamp;
            InitiatorChannelCode = chat.InitiatorChannelCode;
            IsDialog = chat.IsDialog;
            // Writes the backing field directly so building the view model does not call the
            // repository to subscribe or unsubscribe.
            _isNotificationSubscribed = chat.IsNotificationSubscribed;
            // Wraps each member of the chat model in its own view model.
            Members = new ObservableCollectionFast<ChatMemberViewModel>(chat.Members.Members.Select(member => new ChatMemberViewModel(member)));
        }


        private ObservableCollectionFast<ChatMemberViewModel> _members = new ObservableCollectionFast<ChatMemberViewModel>();
        public ObservableCollectionFast<ChatMemberViewModel> Members
        {
            get { return _members; }
            set { SetPropertyChanged(ref _members, value); }
        }

        private bool _hasMessages;
        public bool HasMessages
        {
            get { return _hasMessages; }
            set
            {
                // A false value replaces LastMessageText with the "no messages" resource before
                // the flag is stored.
                if (!value)
                {
                    LastMessageText = BelralioResources.NoMessages;
                }

                SetPropertyChanged(ref _hasMessages, value);
            }
        }

        public async void SendMessage(string text)
        {
            // Blank text or text that fails the current command restriction is dropped before any
            // UI change or network call.
            if (string.IsNullOrWhiteSpace(text) || !checkForTypeCorrectness(text)) return;

            MessagingCenter.Send(this, "MessageSent");

            if (!HasMessages)
            {
                // Only runs when HasMessages is false, so this always sets it to true.
                HasMessages = !HasMessages;
            }

            LastMessageText = text;
            LastMessageTimeStamp = DateTime.Now;

            // The local message is built from the current channel and stamped with the local time
            // until the server's timestamp arrives.
            var self = Settings.CurrentChannel;

            var message = new MessageViewModel
            {
                ChannelCode = self.Code,
                ChannelName = self.Name,
                AvatarColor = self.AvatarColor,
                Description = text,
                TimeStamp = LastMessageTimeStamp,
                Icon = self.Icon,
            };

            // When IsSignalR is set the message is not added here, and the method also stops after
            // the server result.
            if (!IsSignalR)
            {
                Elements.Add(message);
            }
            MessagingCenter.Send(this, "ScrollChatToBottom");

            // The view model is flagged as awaiting a result for the length of this call; a null
            // result leaves the local message without an Id.
            var result = await send(text);

            if (result == null) return;

            // Replaces the local Id and timestamp with the server's values on the already
            // displayed message.
            message.Id = result.Message.Id;
            message.TimeStamp = result.Message.TimeStamp;

            if (IsSignalR) return;
            // Any bot member counts here, unlike send, which skips a bot whose code matches the
            // current channel.
            var bot = Members.FirstOrDefault(member => member.IsBot);

            if (bot == null) return;
            // A result that is not a command result becomes null, and ProcessCommandState treats
            // null like type "F": keyboard and command buttons shown.
            var res = result as CommandRequestResult;

            ProcessCommandState(res);

            // Only a forwarded reply with a non-empty description is shown, as a message from the
            // bot, and it becomes the chat's last message.
            if (string.IsNullOrEmpty(res?.Forward?.Description)) return;
            
            var viewmodel = new MessageViewModel(res.Forward)
            {
                Icon = bot.Icon,
                ChannelCode = bot.Code,
                ChannelName = bot.Name
            };

            Elements.Add(viewmodel);

            LastMessageText = viewmodel.Description;
            LastMessageTimeStamp = viewmodel.TimeStamp;

            MessagingCenter.Send(this, "ScrollChatToBottom");
        }

        /// <summary>
        /// Loads the chat's last stored command result and applies it, restoring the input layout
        /// and the input check.
        /// </summary>
        public async void RefreshCommandState()
        {
            var result = await MessagesRepository.RetrieveLastCommandResult(ChatId);
            ProcessCommandState(result);
        }

        /// <summary>
        /// Resets the keyboard to default on every call, so only "I" and "D" leave it numeric.
        /// Example: type "T" with two options sends "ButtonsRecieved" and shows the buttons and
        /// keyboard sections; "T" with no options hides all four sections. A type outside the
        /// listed cases leaves every flag as it was.
        /// </summary>
        public void ProcessCommandState(CommandRequestResult commandResult)
        {
            _commandResult = commandResult;

            Keyboard = Keyboard.Default;

            switch (commandResult?.MessageType)
            {
                case "F":
                case "":
                case null:
                    IsButtonsSectionVisible = IsButtonsButtonVisible = false;
                    IsBarcodeSectionVisible = IsBarcodeButtonVisible = false;
                    IsKeyboardSectionVisible = IsKeyboardButtonVisible = true;
                    IsCommandButtonsSectionVisible = IsCommandButtonVisible = true;

                    MessagingCenter.Send(this, "ShowCommandButtons");
                    break;
                case "T":
                    // Null and empty Options are treated the same, as no buttons.
                    var any = commandResult.Options != null && commandResult.Options.Any();
                    if (any)
                    {
                        MessagingCenter.Send(this, "ButtonsRecieved", commandResult.Options);
                    }
                    IsButtonsSectionVisible = IsButtonsButtonVisible = any;
                    IsBarcodeSectionVisible = IsBarcodeButtonVisible = false;
                    IsKeyboardSectionVisible = IsKeyboardButtonVisible = any;
                    IsCommandButtonsSectionVisible = IsCommandButtonVisible = false;

                    break;
                case "B":
                    IsButtonsSectionVisible = IsButtonsButtonVisible = false;
                    IsBarcodeSectionVisible = IsBarcodeButtonVisible = true;
                    IsKeyboardSectionVisible = IsKeyboardButtonVisible = true;
                    IsCommandButtonsSectionVisible = IsCommandButtonVisible = false;

                    break;
                // Numeric input types hide every section and button and switch to the numeric
                // keyboard; checkForTypeCorrectness then checks the typed text against the same
                // type.
                case "I":
                case "D":
                    IsButtonsSectionVisible = IsButtonsButtonVisible = false;
                    IsBarcodeSectionVisible = IsBarcodeButtonVisible = false;
                    IsKeyboardSectionVisible = IsKeyboardButtonVisible = false;
                    IsCommandButtonsSectionVisible = IsCommandButtonVisible = false;
                    Keyboard = Keyboard.Numeric;

                    break;
            }
            // One delayed scroll after any state change, as in the section commands.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                MessagingCenter.Send(this, "ScrollChatToBottom");
                return false;
            });
        }

        private async Task<AddMessageResult> send(string messageText)
        {
            if (string.IsNullOrWhiteSpace(messageText)) return new AddMessageResult { Success = false };

            // The scope object is disposed when the request returns or throws.
            using (new AwaitingMessageResult(this))
            {
                // Picks the first bot member other than the current channel; with none, the text
                // goes out as an ordinary chat message.
                var botChatMember = Members
                    .FirstOrDefault(channel => channel.IsBot && !Text.CompareEx(channel.Code, Settings.CurrentChannelCode));

                if (botChatMember == null)
                {
                    return await MessagesRepository.Send(Settings.CurrentChannelCode, ChatId, messageText);
                }

                // Text without a leading slash goes to the bot with an empty command name and the
                // whole text as its argument.
                if (!messageText.StartsWith("/"))
                {
                    return await MessagesRepository.TryExecuteCommand(
                        Settings.CurrentChannelCode,
                        botChatMember.Code,
                        string.Empty,
                        ChatId,
                        messageText);
                }

                // A slash command like "/price 42" splits into "price" and "42"; "/a b c" sends "a"
                // with the argument "b c".
                var result = messageText.Split();
                // Replace removes every "/" in the first word, so "/a/b x" sends command "ab" with
                // argument "x".
                return await MessagesRepository.TryExecuteCommand(
                    Settings.CurrentChannelCode,
                    botChatMember.Code,
                    result.FirstOrDefault().Replace("/", string.Empty),
                    ChatId,
                    string.Join(" ", result.Skip(1)));
            }
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadPrevious(DateTime dateTime)
        {
            var requestResult = await MessagesRepository.GetPrevious(Settings.CurrentChannelCode, ChatId, dateTime);
            
            var result = requestResult.Messages;

            if (result != null)
            {
                // A page size of 0, or a full page, means more data may exist. Example: page size
                // 20 with 20 messages keeps paging, 7 messages stops it. A null message list
                // leaves HasMoreData unchanged.
                HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == result.Count;
            }
            
            return GetMessageViewModels(requestResult.Messages);
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadNext(DateTime dateTime)
        {
            var result = await MessagesRepository.GetNext(Settings.CurrentChannelCode, ChatId, dateTime);
            // Unlike LoadPrevious, this does not change HasMoreData.
            return GetMessageViewModels(result.Messages);
        }

        protected IEnumerable<MessageViewModel> GetMessageViewModels(IEnumerable<Message> messages)
        {
            var list = new List<MessageViewModel>();
            var factory = DependencyService.Get<IMessageViewModelFactory>();

            // A null sequence gives an empty list. Each message gets a view model from the factory
            // keyed by its Id, then has its model applied.
            foreach (var message in messages ?? new List<Message>())
            {
                var viewModel = factory.GetViewModel(message.Id);
                viewModel.SetModel(message);
                list.Add(viewModel);
            }
            return list;
        }

        /// <summary>
        /// The two overrides cross over: appending to this chat's bottom calls the base top append,
        /// and the reverse, to match the reversed timeline.
        /// </summary>
        protected override void AppendElementsToBottom(IEnumerable<MessageViewModel> elements)
        {
            appendElements(elements, base.AppendElementsToTop);
        }

        protected override void AppendElementsToTop(IEnumerable<MessageViewModel> elements)
        {
            appendElements(elements, base.AppendElementsToBottom);
        }

        private void appendElements(IEnumerable<MessageViewModel> elements, Action<IEnumerable<MessageViewModel>> appendAction)
        {
            // Made into a list once so Any and Max do not enumerate a lazy sequence again.
            var countable = elements as IList<MessageViewModel> ?? elements.ToList();

            appendAction(countable);

            // The empty check must come first, because Max over an empty sequence of DateTime
            // throws.
            if (!countable.Any()) return;
            // "MessageReceived" is sent only when the newest appended message is later than
            // LastMessageTimeStamp. Example: a last stamp of 10:00 with elements at 09:58 and
            // 10:05 sends it; elements at 09:58 and 09:59 do not.
            if (countable.Max(element => element.TimeStamp) <= LastMessageTimeStamp) return;
            MessagingCenter.Send(this, "MessageReceived");
        }

        private bool checkForTypeCorrectness(string text)
        {
            // With no stored result, no restrictions or no message type, any text passes.
            var restrictions = _commandResult?.Restrictions;

            if (restrictions == null)
                return true;

            var messageType = _commandResult.MessageType;

            if (string.IsNullOrEmpty(messageType))
                return true;

            // A "+" anywhere in the restrictions forbids negative values; the numeric types below
            // need this, and others ignore it.
            var allowsNegative = !restrictions.Contains("+");

            switch (messageType)
            {
                case "I":
                    int integerValue;
                    // Parsed with the current culture. Example with restriction "+": "12" passes,
                    // "-5" parses but fails the sign check, and "abc" fails parsing.
                    if (!int.TryParse(text, out integerValue))
                        return false;
                    if (allowsNegative) return true;
                    return integerValue >= 0;
                case "D":
                    decimal doubleValue;
                    // Same as the integer case but parsed as decimal, so "3.5" passes where the
                    // current culture uses "." as its decimal separator.
                    if (!decimal.TryParse(text, out doubleValue))
                        return false;
                    return allowsNegative || (doubleValue >= 0);
            }

            // Types other than "I" and "D" accept any text.
            return true;
        }
    }
}
