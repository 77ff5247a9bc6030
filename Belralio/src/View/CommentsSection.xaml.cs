/*
 * Shows a conversation for a HubViewModel as a list of incoming and outgoing message templates,
 * with an entry box that suggests channel tags once the text starts with "@". The constructor
 * binds the view model and hands it delegates that read, clear and set the entry text. OnLoaded
 * must run once after construction: it refreshes the elements, pages in older messages when the
 * last row appears, and subscribes to MessagingCenter notices such as incoming push payloads.
 * Those payloads are inserted into Elements by timestamp, newest first. OnAppearing and
 * OnDisappearing pair up the subscriptions for message taps and sent messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.Core.Controls;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Common.Core;
using Common.Core.Interfaces;
using Belralio.Helpers;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Belralio.Model;
using Common.Core.Helpers;
using Actions = Belralio.Helpers.Actions;

namespace Belralio.View
{
    public partial class CommentsSection : ContentView, Common.Core.ViewModel.ISubscriber
    {
        HubViewModel _viewModel;

        /// <summary>
        /// initialize runs first, so MessageEntry exists and the view model's delegates are set
        /// before the suggestion handler is attached.
        /// </summary>
        public CommentsSection(HubViewModel viewModel)
        {
            initialize(viewModel);

            MessageEntry.ViewModel = new CommentsChannelContextHelpViewModel();
            MessageEntry.SuggestionSelected += (sender, selectedItem) =>
            {
                var channel = selectedItem as ChannelTag;
                if (channel == null) return;

                // Replaces only the last whitespace-separated word with the chosen channel code
                // and a trailing space; for example "hi @ab" becomes "hi " followed by the code
                // and a space.
                var words = MessageEntry.TextEntry.Text.Split();
                words[words.Length - 1] = string.Format("{0} ", channel.Code);
                MessageEntry.TextEntry.Text = string.Join(" ", words);
            };
        }

        void initialize(HubViewModel viewModel)
        {
            // BindingContext is set before InitializeComponent, so bindings in the XAML resolve
            // against the view model straight away.
            BindingContext = _viewModel = viewModel;

            InitializeComponent();

            MessagesListView.ItemTemplate = new DataTemplateSelector { Selector = onItemAppeared }.Template;

            // The view model pulls the outgoing text through this delegate, which also clears the
            // entry, so each read takes the text only once.
            _viewModel.OutGoingMessage = () =>
            {
                var out_going_text = MessageEntry.TextEntry.Text;
                MessageEntry.TextEntry.Text = string.Empty;

                return out_going_text;
            };

            _viewModel.SetMessageText = newText => MessageEntry.TextEntry.Text = newText;
        }

        /// <summary>
        /// Set true while the last element is on screen and false when it leaves, so new messages
        /// scroll into view only if the user was already at that end.
        /// </summary>
        bool _toScollOnLoad;

        public ListView ListView { get { return MessagesListView; } }

        /// <summary>
        /// Null when Elements is empty; ScrollToTop uses this as its emptiness check.
        /// </summary>
        public object LastMessage { get { return _viewModel.Elements.LastOrDefault(); } }

        public async Task OnLoaded()
        {
            await _viewModel.RefreshElements();

            MessagesListView.ItemAppearing +=
                async (sender, args) =>
                {
                    // Paging runs inside a Busy scope on the view model.
                    using (new Busy(_viewModel))
                    {
                        _viewModel.HasComments = _viewModel.Elements.Count > 0;
                        // Cleared for good once a page load adds no elements, so paging stops
                        // after the history runs out.
                        if (!_isLoadPreviousAllowed) return;

                        MessageViewModel lastElement = _viewModel.Elements.LastOrDefault();

                        if (args.Item != lastElement) return;
                        // Throttles paging to one load per three seconds; because _lastLoaded
                        // starts at construction time, no older page loads within the first three
                        // seconds after the view is built.
                        if ((DateTime.Now - _lastLoaded).TotalSeconds <= 3) return;

                        _lastLoaded = DateTime.Now;

                        int previousCount = _viewModel.Elements.Count;

                        await _viewModel.LoadPrevious();

                        // Scrolls back to the element that triggered the load so the view stays
                        // put after older items are added.
                        if (lastElement != null)
                            MessagesListView.ScrollTo(lastElement, ScrollToPosition.End, false);

                        if (previousCount == _viewModel.Elements.Count) _isLoadPreviousAllowed = false;
                    }
                };

            MessagingCenter.Subscribe<ApplicationBase, bool>
            (
                this,
                "NetworkReachableChanged",
                (sender, isConnected) =>
                {
                    if (!isConnected) return;

                    if (!_isPageActive)
                    {
                        _pendingToReread = true;
                    }
                }
            );

            // The payload handler reaches this view through a weak reference rather than capturing
            // this directly.
            var weakSelf = new WeakReference(this);
            Action<ApplicationBase, NotificationPayload> incomingPayloadReceivedProcessor =
            (ApplicationBase app, NotificationPayload payload) =>
            {
                (weakSelf.Target as CommentsSection).onIncomingPayload(payload);
            };

            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(weakSelf.Target, "IncomingPayloadReceived", incomingPayloadReceivedProcessor);

            // Any navigation page change drops the payload subscription; UnsubscribeFromMessages
            // and the finalizer drop it as well.
            MessagingCenter.Subscribe<ApplicationBase>(this, "NavigationPageChanged", (sender) =>
            {
                MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
            });
        }

        /// <summary>
        /// Accepts only MessageIncome notifications for this chat that carry every key it reads; a
        /// payload that lacks any key is ignored.
        /// </summary>
        private void onIncomingPayload(NotificationPayload notification)
        {
            if (!_isPageActive) return;

            if (notification.Action != Actions.MessageIncome)
                return;

            if (notification.Message == null ||
                notification.Payload == null)
                return;

            object chat_id;
            if (!(notification.Payload.TryGetValue("CHATID", out chat_id) && chat_id != null))
                return;

            var chat_id_value = chat_id as string;
            if (!Text.CompareEx(_viewModel.ChatId, chat_id_value))
                return;

            object time_stamp;
            if (!notification.Payload.TryGetValue("TIMESTAMP", out time_stamp))
                return;

            // The timestamp is converted to local time so it can be compared with the local
            // timestamps already in Elements.
            DateTime timeStampLocal = Convert.ToDateTime(time_stamp).ToLocalTime();

            object message_id;
            if (!notification.Payload.TryGetValue("MESSAGEID", out message_id))
                return;

            object message_text;
            if (!notification.Payload.TryGetValue("MESSAGE", out message_text))
                return;

            object channel_code;
            if (!notification.Payload.TryGetValue("CHANNELCODE", out channel_code))
                return;

            object channel_name;
            if (!notification.Payload.TryGetValue("CHANNELNAME", out channel_name))
                return;

            object icon_url;
            if (!notification.Payload.TryGetValue("ICON", out icon_url))
                return;

            var messageOut = new MessageViewModel
            {
                Id = message_id.ToString(),
                TimeStamp = timeStampLocal,
                Description = message_text.ToString(),
                ChannelCode = channel_code.ToString(),
                ChannelName = channel_name.ToString(),
                Icon = icon_url.ToString(),
            };

            // Walks from the oldest end toward the newest. With timestamps [10:05, 10:03, 10:01]
            // and a new 10:02, index 1 (10:03) is the first newer entry, so the message goes in at
            // index 2. Only the entries scanned before that stop are checked for a duplicate Id.
            for (int i = _viewModel.Elements.Count - 1; i >= 0; i--)
            {
                var vm = _viewModel.Elements[i];

                if (vm.Id == messageOut.Id)
                    return;

                if (vm.TimeStamp > messageOut.TimeStamp)
                {
                    _viewModel.Elements.Insert(i + 1, messageOut);
                    ScrollToTop(false);
                    return;
                }
            }

            // No existing entry is newer, so the message becomes the newest at index 0.
            _viewModel.Elements.Insert(0, messageOut);
            ScrollToTop(false);
        }

        bool _isPageActive = true;
        bool _isLoadPreviousAllowed = true;
        /// <summary>
        /// Holds the time of the last older-page load and feeds the three-second throttle.
        /// </summary>
        DateTime _lastLoaded = DateTime.Now;

        /// <summary>
        /// Reads any new messages first, then clears the pending-reread flag and subscribes the tap
        /// and sent handlers, which OnDisappearing removes.
        /// </summary>
        public void OnAppearing()
        {
            _isPageActive = true;
            readNewMessages();
            _pendingToReread = false;

            MessagingCenter.Subscribe<MessageViewModel>(ApplicationBase.Current, "MessageTapped", async (MessageViewModel sender) =>
            {
                var page = Parent as Page;
                if (page == null) return;

                var selected_action = await page.DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer);

                var entry = MessageEntry.TextEntry;
                if (selected_action == BelralioResources.Answer)
                {
                    if (!string.IsNullOrEmpty(entry.Text))
                    {
                        // Skips the reply if the entry already starts with this channel's
                        // lower-cased tag, compared ordinally.
                        if (entry.Text.StartsWith(string.Format("@{0}", sender.ChannelCode?.ToLower()), StringComparison.Ordinal)) return;
                    }

                    // Prefixes the current text with a reply tag; channel "Abc" and text "hello"
                    // give "@abc, hello".
                    entry.Text = string.Format("@{0}, {1}", sender.ChannelCode?.ToLower(), entry.Text);
                    entry.Unfocus();
                }
            });

            MessagingCenter.Subscribe<ApplicationBase>(ApplicationBase.Current, "MessageSent", async (sender) =>
            {
                // Waits 200 ms before clearing and unfocusing the entry.
                await Task.Delay(200);
                MessageEntry.TextEntry.Text = string.Empty;
                MessageEntry.TextEntry.Unfocus();
            });
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<MessageViewModel>(ApplicationBase.Current, "MessageTapped");
            MessagingCenter.Unsubscribe<ApplicationBase>(ApplicationBase.Current, "MessageSent");
        }

        /// <summary>
        /// Loads older messages when the list is empty, otherwise newer ones. It is async void, so
        /// callers do not wait for it.
        /// </summary>
        private async void readNewMessages()
        {
            var previous_count = _viewModel.Elements.Count;
            if (previous_count == 0)
                await _viewModel.LoadPrevious();
            else
                await _viewModel.LoadNext();

            // Scrolls only if the last row was visible and the count actually changed.
            if (_toScollOnLoad &&
                _viewModel.Elements.Count != 0 &&
                previous_count != _viewModel.Elements.Count)
                MessagesListView.ScrollTo(LastMessage, ScrollToPosition.End, false);

            // Updates the view model's LastMessage text only when the last element is a Message.
            var newMessage = LastMessage as Message;
            if (newMessage != null)
            {
                _viewModel.LastMessage = newMessage.Description;
            }
        }

        /// <summary>
        /// Index 0 holds the newest message, so this shows the newest end of the list.
        /// </summary>
        public void ScrollToTop(bool animated = true)
        {
            if (LastMessage != null)
                MessagesListView.ScrollTo(_viewModel.Elements.FirstOrDefault(), ScrollToPosition.Start, animated);
        }

        /// <summary>
        /// Template selector: messages from the current channel use the outgoing template, and
        /// everything else, including non-MessageViewModel items, uses the incoming one.
        /// </summary>
        DataTemplate onItemAppeared(object item)
        {
            MessageViewModel message = item as MessageViewModel;
            if (message != null &&
                Text.CompareEx(message.ChannelCode, Settings.CurrentChannelCode))
            {
                return (DataTemplate)Resources["OutgoingDataTemplate"];
            }

            return (DataTemplate)Resources["IncomingDataTemplate"];
        }

        void onMessageAppearing(object sender, ItemVisibilityEventArgs arguments)
        {
            if (arguments.Item == LastMessage)
                _toScollOnLoad = true;
        }
        void onMessageDisappearing(object sender, ItemVisibilityEventArgs arguments)
        {
            if (arguments.Item == LastMessage)
                _toScollOnLoad = false;
        }

        /// <summary>
        /// Clearing the selection lets a later tap on the same row raise ItemSelected again.
        /// </summary>
        void onItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
            MessageEntry.TextEntry.Unfocus();
        }

        /// <summary>
        /// Set when the network comes back while the page is not active, and cleared in
        /// OnAppearing.
        /// </summary>
        bool _pendingToReread;


        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
        }

        ~CommentsSection()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
        }

        /// <summary>
        /// Narrows the base channel suggestions to text that starts with "@" and searches using
        /// only its last word.
        /// </summary>
        class CommentsChannelContextHelpViewModel : ChannelHelpViewModel
        {
            public override bool SearchCondition(string messageText)
            {
                return base.SearchCondition(messageText) && messageText.StartsWith("@");
            }

            public override Task<List<object>> GetSuggestionsInner(string messageText)
            {
                var messageArgs = messageText.Split();
                var searchPattern = messageArgs.LastOrDefault();

                return base.GetSuggestionsInner(searchPattern);
            }
        }
    }
}
