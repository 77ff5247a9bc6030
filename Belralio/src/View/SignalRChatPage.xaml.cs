/*
 * A chat page that shows a conversation's messages, reply buttons sent by the chat and, when a bot
 * takes part, its command buttons and command suggestions. The constructor builds the toolbar,
 * OnLoaded sets up pull-to-load-older and the bot's commands, and OnAppearing/OnDisappearing add
 * and remove MessagingCenter subscriptions so that view-model events only reach the page while it
 * is shown. Incoming push payloads for this chat are inserted into ViewModel.Elements in timestamp
 * order. _isPageActive and _pendingToReread link network-reconnect events to the next appearance,
 * so messages are reread either at once or when the page returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Converters;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.Model.Messanger;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	public partial class SignalRChatPage : SignalRChatPageXaml
	{
		/// <summary>
		/// True while the last message is on screen (set by
		/// onMessageAppearing/onMessageDisappearing); readNewMessages only follows new messages to
		/// the bottom when this is set.
		/// </summary>
		private bool _toScollOnLoad;
		/// <summary>
		/// First bot member of a dialog chat, taken in initialize; when it is non-null, OnLoaded
		/// loads that bot's commands and turns on command suggestions.
		/// </summary>
		private ChatMemberViewModel _botChannel;
		private bool _isPageActive = true;
		/// <summary>
		/// Starts true so the first OnAppearing always loads messages; it is set again when the
		/// network comes back while the page is hidden.
		/// </summary>
		private bool _pendingToReread = true;
		public List<CommandInfo> CommandInfos { get; set; }

		#region -- Public properties --

		public object FirstMessage
		{
			get { return ViewModel.Elements.FirstOrDefault(); }
		}

		public object LastMessage
		{
			get { return ViewModel.Elements.LastOrDefault(); }
		}

		#endregion

		#region -- Private helpers --

		/// <summary>
		/// The same lists serve as labels and as values, so each reply button sends exactly its own
		/// text.
		/// </summary>
		private void fillOptions(List<List<string>> options)
		{
			fillStackWithButtons(ButtonsStack, ButtonsScroll, options, options);
		}

		private void fillCommandButtons()
		{
			// With no commands, any buttons left from an earlier fill are cleared so stale
			// commands don't stay on screen.
			if (CommandInfos == null || CommandInfos.Any() == false)
			{
				CommandButtonsStack.Children.Clear();
				return;
			}
			var lastRow = 0;
			var optionNames = new List<List<string>>();
			var options = new List<List<string>>();

			// Commands with Row or Column 0 are skipped; the rest are taken row by row, left to
			// right.
			foreach (var commandInfo in CommandInfos.OrderBy(command => command.Row).ThenBy(command => command.Column).Where(commandInfo => commandInfo.Row != 0 && commandInfo.Column != 0))
			{
				if (commandInfo.Arguments == null || commandInfo.Arguments.All(string.IsNullOrEmpty))
				{
					// Commands of one Row share a line of buttons, in Column order.
					if (lastRow != commandInfo.Row)
					{
						optionNames.Add(new List<string>());
						options.Add(new List<string>());
						lastRow = commandInfo.Row;
					}
					optionNames.LastOrDefault().Add($"{commandInfo.Info}");
					options.LastOrDefault().Add($"/{commandInfo.Code}");
				}
				else
				{
					// A command with arguments gets its own rows, and lastRow is reset so the next
					// argument-free command also starts a fresh row. For example, A(1,1), B(1,2)
					// and C(2,1) with arguments x and y give the rows [A B], [C], [C x], [C y],
					// which send "/A", "/B", "/C", "/C x" and "/C y".
					lastRow = 0;
					optionNames.Add(new List<string>());
					options.Add(new List<string>());
					var lastOptionName = optionNames.LastOrDefault();
					var lastOptions = options.LastOrDefault();
					if (lastOptionName.Any() == false)
					{
						lastOptionName.Add($"{commandInfo.Info}");
						lastOptions.Add($"/{commandInfo.Code}");
					}
					else
					{
							optionNames.LastOrDefault().Insert(commandInfo.Column - 1, $"{commandInfo.Info}");
							options.LastOrDefault().Insert(commandInfo.Column - 1, $"/{commandInfo.Code}");
					}
					// Each argument gets a full-width button of its own, sending the command code
					// followed by that argument.
					foreach (var argument in commandInfo.Arguments)
					{
						optionNames.Add(new List<string>());
						optionNames.LastOrDefault().Add($"{commandInfo.Info} {argument}");
						options.Add(new List<string>());
						options.LastOrDefault().Add($"/{commandInfo.Code} {argument}");
					}
				}
			}
			fillStackWithButtons(CommandButtonsStack, CommandButtonsScroll, optionNames, options);
		}

		/// <summary>
		/// optionNames and options must be parallel, with the same row and column counts, because
		/// each button's label comes from optionNames[i][q] and the text it sends from
		/// options[i][q].
		/// </summary>
		private void fillStackWithButtons(StackLayout buttonsStack, VisualElement buttonScroll, IReadOnlyList<List<string>> optionNames, List<List<string>> options)
		{
			buttonsStack.Children.Clear();
			if (options == null || options.Any() == false)
			{
				return;
			}
			// Height is 45 per row for up to three rows, then stays at 135 and the rest scrolls;
			// for example 2 rows give 90 and 5 rows give 135.
			buttonScroll.HeightRequest = optionNames.Count <= 3 ? optionNames.Count*45 : 135;
			for (var i = 0; i < optionNames.Count; i++)
			{
				var option = optionNames[i];
				var stack = new Grid
				{
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill
				};
				stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				stack.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
				var j = 0;
				for (var q = 0; q < option.Count; q++)
				{
					var button = new Button
					{
						Text = option[q],
					};
					button.BackgroundColor = Color.FromHex("#E4E7EB");
					button.TextColor = Color.FromHex("#65676A");
					switch (Device.RuntimePlatform)
					{
						case Device.iOS:
							button.HeightRequest = 35;
							break;
						default:
							button.HeightRequest = 40;
							break;
					}
					// The loop indices are copied so each button's command keeps its own row and
					// column instead of the final loop values.
					var innerI = i;
					var innerJ = q;
					button.Command = new Command(() => { ViewModel.SendMessage(options[innerI][innerJ]); });
					button.BindingContext = ViewModel;

					stack.Children.Add(button, j++, 0);
					// A row with a single button spans both star columns so it fills the width.
					if (option.Count == 1)
					{
						Grid.SetColumnSpan(button, 2);
					}
				}
				buttonsStack.Children.Add(stack);
			}
			// Unfocusing the entry hides the keyboard so the new buttons are visible.
			MessageEntry.TextEntry.Unfocus();
		}

		private void initialize()
		{
			InitializeComponent();
			ViewModel.IsSignalR = true;
			ViewModel.IsMessageAnswerSwitcherVisible = false;
			// Each item chooses its template through onItemAppeared: outgoing for the user's own
			// messages, incoming for everything else.
			MessagesListView.ItemTemplate = new DataTemplateSelector { Selector = onItemAppeared }.Template;

			var sectionButtonHeight = 40;
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					sectionButtonHeight = 30;
					break;
				case Device.Android:
					ButtonsSectionButton.WidthRequest = BarcodeSectionButton.WidthRequest = CommandSectionButton.WidthRequest = KeyboardSectionButton.WidthRequest = 40;
					break;
			}
			ButtonsSectionButton.HeightRequest = BarcodeSectionButton.HeightRequest = CommandSectionButton.HeightRequest = KeyboardSectionButton.HeightRequest = sectionButtonHeight;

			// These delegates let the view model read and replace the entry's text without holding
			// a reference to the control.
			ViewModel.OutGoingMessage = () => MessageEntry.TextEntry.Text;
			ViewModel.SetMessageText = newText => { MessageEntry.TextEntry.Text = newText; };

			// Only dialogs look for a bot; group chats turn command suggestions off here, and
			// dialogs without a bot have them turned off in OnLoaded.
			if (ViewModel.IsDialog)
			{
				_botChannel = ViewModel.Members.FirstOrDefault(channel => channel.IsBot);
				return;
			}
			MessageEntry.ContextHelpEnabled = false;
		}

		#endregion

		#region -- Constructors --

		public SignalRChatPage()
		{
			initialize();
		}

		public SignalRChatPage(ChatViewModel chat) : base(chat)
		{
			initialize();
			// Only group chats get a leave action; dialogs can't be left from this page.
			if (!ViewModel.IsDialog)
			{
				ToolbarItems.Add(new ToolbarItem
				{
					Command = new Command(async () =>
					                                          {
						                                             var answer = await this.DisplayActionSheet(BelralioResources.LeaveQuestion, BelralioResources.Cancel, BelralioResources.LeaveChat);
						                                             if (answer != BelralioResources.LeaveChat)
						                                             {
							                                             return;
						                                             }

						                                             // The page is popped only after the server accepts
						                                             // the leave; on an error, HandleRequestResult
						                                             // reports it and the user stays in the chat.
						                                             var requestResult = await ChatRepository.LeaveChat(ViewModel.ChatId, Settings.CurrentChannelCode);
						                                             if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
						                                                                                    {
							                                                                                    RequestResult = requestResult
						                                                                                    }).HasError)
						                                             {
							                                             return;
						                                             }

						                                             // The view model is sent as the "LeftChat" message
						                                             // so other listeners can drop this chat before the
						                                             // page closes.
						                                             MessagingCenter.Send(ViewModel, "LeftChat");
						                                             await Navigation.PopAsync();
					                                             }),
					Icon = "ic_exit.png",
					Text = BelralioResources.LeaveChat
				}
				);
			}

			var options = new ToolbarItem
			{
				Text = BelralioResources.Settings,
				Icon = "more.png"
			};
			// In a dialog the settings item only toggles notifications, offering the opposite of
			// the current subscription; group chats open the full settings page instead.
			if (chat.IsDialog)
			{
				options.Clicked += async (sender, args) =>
				                   {
					                   var action = await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null,
					                                                         ViewModel.IsNotificationSubscribed ? BelralioResources.DoNotReceiveNotifications : BelralioResources.ReceiveNotifications);
					                   if (action == BelralioResources.DoNotReceiveNotifications)
					                   {
						                   ViewModel.IsNotificationSubscribed = false;
					                   }
					                   else if (action == BelralioResources.ReceiveNotifications)
					                   {
						                   ViewModel.IsNotificationSubscribed = true;
					                   }
				                   };
			}
			else
			{
				options.Clicked += (sender, args) =>
				                   {
					                   Device.BeginInvokeOnMainThread(() => { Navigation.PushAsync(new ChatSettingsPage(ViewModel)); });
				                   };
			}
			ToolbarItems.Add(options);
			// Focusing the entry switches the view model to its keyboard section.
			MessageEntry.Focused += (sender, args) =>
			                        {
				                        ViewModel.KeyboardSectionCommand.Execute(null);
			                        };
		}

		#endregion

		#region -- Overrides --

		private void onMessagesRecieved(ChatViewModel model)
		{
			// Called off the main thread, so the rebuild of the command buttons is marshalled to
			// the UI thread.
			Device.BeginInvokeOnMainThread(fillCommandButtons);
		}

		private async void onMessageTapped(MessageViewModel model)
		{
			// Delete is offered only for the user's own message in a dialog that has a bot member;
			// every other case offers only Answer.
			var action = Text.CompareEx(model.ChannelCode, Settings.CurrentChannelCode) && ViewModel.IsDialog ? ViewModel.Members.Any(member => member.IsBot) ?
				await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, BelralioResources.Delete)
				: await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer)
				: await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer);

			if (action == BelralioResources.Delete)
			{
				var res = await MessagesRepository.DeleteMessage(model.ChatId, model.Id);
				if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
				                                       {
					                                       RequestResult = res
				                                       }).HasError)
				{
					return;
				}
				ViewModel.Elements.Remove(model);
				return;
			}
			// Answer does nothing if the entry already starts with the mention, so tapping twice
			// doesn't add a second prefix.
			if (action != BelralioResources.Answer || (MessageEntry.TextEntry.Text ?? string.Empty).StartsWith($"@{model.ChannelCode?.ToLower()}"))
			{
				return;
			}

			// Puts a lower-cased mention in front of the draft; for sender code "ABC" and draft
			// "hi" the entry becomes "@abc, hi".
			MessageEntry.TextEntry.Text = $"@{model.ChannelCode?.ToLower()}, {MessageEntry.TextEntry.Text}";
			MessageEntry.TextEntry.Unfocus();
		}

		private void onMessageSent(ChatViewModel sender)
		{
			MessageEntry.TextEntry.Text = string.Empty;
			MessageEntry.TextEntry.Unfocus();
		}

		private void onScrollChatToBottom(ChatViewModel sender)
		{
			scrollToBottom(false);
		}

		private void onReceiveButtonToFill(ChatViewModel sender, List<List<string>> options)
		{
			Device.BeginInvokeOnMainThread(()=>fillOptions(options));
		}

		private void onNetworkReachableChanged(ApplicationBase sender, bool isConnected)
		{
			// Losing the connection does nothing; only reconnects cause a reread.
			if(!isConnected)
			{
				return;
			}

			if(_isPageActive)
			{
				readNewMessages(false);
			}
			else
			{
				// While the page is hidden, the reread is put off until the next OnAppearing.
				_pendingToReread = true;
			}
		}

		protected override async void OnLoaded()
		{
			base.OnLoaded();
			// Setup waits half a second after loading before it touches the list and the bot's
			// commands.
			await Task.Delay(TimeSpan.FromSeconds(0.5d));
			MessagesListView.RefreshCommand = new Command(async () =>
			                                              {
				                                             // The item that was first before older messages are
				                                             // loaded is kept, and the list scrolls back to it so
				                                             // the user's place is held.
				                                             var oldItem = FirstMessage;
				                                             MessagesListView.IsRefreshing = true;
				                                             if(ViewModel.HasMoreData == true)
				                                             {
					                                             await ViewModel.LoadPrevious();
				                                             }
				                                             MessagesListView.IsRefreshing = false;
				                                             MessagesListView.ScrollTo(oldItem, ScrollToPosition.Start, false);
			                                             });
			if (_botChannel != null)
			{
				ViewModel.IsMessageAnswerSwitcherVisible = true;
				CommandHelpViewModel commandContextHelpViewModel = new CommandHelpViewModel(_botChannel.Code);
				MessageEntry.ViewModel = commandContextHelpViewModel;
				// Asking for suggestions with the bare "/" prefix fills the help model's
				// CommandInfos, which fillCommandButtons later turns into buttons.
				await commandContextHelpViewModel.GetSuggestionsInner("/");
				CommandInfos = commandContextHelpViewModel.CommandInfos;

				MessageEntry.SuggestionSelected += (sender, selectedItem) =>
				                                   {
					                                   // A picked suggestion is sent at once as its
					                                   // "/code", and the context help is cleared whatever
					                                   // the type of the picked item.
					                                   var commandInfo = selectedItem as CommandInfo;
					                                   if (commandInfo != null)
					                                   {
						                                   ViewModel.SendMessage($"/{commandInfo.Code}");
					                                   }
					                                   MessageEntry.ViewModel.ClearContext();
					                                   MessageEntry.TextEntry.Unfocus();
				};
				ViewModel.RefreshCommandState();
			}
			else
			{
				MessageEntry.ContextHelpEnabled = false;
			}

			// Subscribed once in OnLoaded rather than per appearance, so reconnects are also seen
			// while the page is hidden; only the finalizer removes it.
			MessagingCenter.Subscribe<ApplicationBase, bool>(this, "NetworkReachableChanged", onNetworkReachableChanged);
		}

		protected override void OnAppearing()
		{
			// Jumps to the bottom without animation before the reread, which itself scrolls again
			// once new messages arrive.
			scrollToBottom(true);
			base.OnAppearing();
			_isPageActive = true;
			if (_pendingToReread)
			{
				readNewMessages(false);
				_pendingToReread = false;
			}

			// Each subscription here is removed in OnDisappearing, so events only reach the page
			// while it is shown.
			MessagingCenter.Subscribe(this, "ShowCommandButtons", (Action<ChatViewModel>)onMessagesRecieved);
			MessagingCenter.Subscribe(this, "MessageTapped", (Action<MessageViewModel>)onMessageTapped);
			MessagingCenter.Subscribe(this, "MessageSent", (Action<ChatViewModel>)onMessageSent);
			MessagingCenter.Subscribe(this, "ScrollChatToBottom", (Action<ChatViewModel>)onScrollChatToBottom);
			MessagingCenter.Subscribe(this, "ButtonsRecieved", (Action<ChatViewModel, List<List<string>>>)onReceiveButtonToFill);
			MessagingCenter.Subscribe(this, "IncomingUrl", (Action<ApplicationBase, Uri>)(async (sender, uri) =>
			{
				var query = HttpUtility.ParseQueryString(uri.Query);
				// Only "sendmessage" links are handled, and only when they carry both content and
				// chatId and the chatId matches this chat.
				if (!Text.CompareEx(uri.Host, "sendmessage"))
				{
					return;
				}

				string messageContent;
				string chatId;

				if (query.TryGetValue("content", out messageContent) && query.TryGetValue("chatId", out chatId))
				{
					if (chatId != ViewModel.ChatId)
					{
						return;
					}
					// Waits half a second before sending the linked message.
					await Task.Delay(TimeSpan.FromSeconds(0.5d));
					ViewModel.SendMessage(messageContent);
				}
			}));
		}

		private async void readNewMessages(bool firstLaunch)
		{
			var previousCount = ViewModel.Elements.Count;
			// The list is forced to the bottom on first launch or when it was empty; otherwise it
			// follows new messages only if the last one was on screen.
			var toScroll = firstLaunch || previousCount == 0;
			if (ViewModel.Elements.Any())
			{
				if (toScroll)
				{
					scrollToBottom(firstLaunch);
				}
				else if (_toScollOnLoad && previousCount != ViewModel.Elements.Count)
				{
					scrollToBottom(firstLaunch);
				}
			}
			// Scrolling happens both before and after the refresh; the later scroll is queued on
			// the main thread so it runs once the list shows the refreshed elements.
			await ViewModel.RefreshElements();
			if (ViewModel.Elements.Any())
			{
				if (toScroll)
				{
					Device.BeginInvokeOnMainThread(() => { scrollToBottom(firstLaunch); });
				}
				else if (_toScollOnLoad && previousCount != ViewModel.Elements.Count)
				{
					Device.BeginInvokeOnMainThread(() => { scrollToBottom(firstLaunch); });
				}
			}

			// The newest message's text and time go back to the view model, and HasMessages is set
			// false when the chat is empty.
			var lastMessageModel = LastMessage as MessageViewModel;
			if (lastMessageModel != null)
			{
				ViewModel.LastMessageText = lastMessageModel.Description;
				ViewModel.LastMessageTimeStamp = lastMessageModel.TimeStamp;
				ViewModel.HasMessages = true;
			}
			else
			{
				ViewModel.HasMessages = false;
			}
		}

		private void scrollToBottom(bool isFirstLaunch)
		{
			if (LastMessage != null)
			{
				// Animated only after the first launch, so the first load lands on the last
				// message without a visible scroll.
				MessagesListView.ScrollTo(LastMessage, ScrollToPosition.Start, !isFirstLaunch);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_isPageActive = false;
			// Each name and type pair matches a subscription made in OnAppearing.
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ShowCommandButtons");
			MessagingCenter.Unsubscribe<MessageViewModel>(this, "MessageTapped");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ScrollChatToBottom");
			MessagingCenter.Unsubscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved");
			MessagingCenter.Unsubscribe<ApplicationBase, Uri>(this, "IncomingUrl");

		}

		protected override void OnIncomingPayload(NotificationPayload notification)
		{
			base.OnIncomingPayload(notification);
			// Payloads are ignored while the page is hidden; the messages come in with the next
			// reread instead.
			if (!_isPageActive)
			{
				return;
			}

			if (notification.Action != Actions.MessageIncome || notification.Message == null)
			{
				return;
			}

			object sourceChatIdObject = null;
			var payload = notification.Payload;
			if (payload == null || !payload.TryGetValue("CHATID", out sourceChatIdObject) || sourceChatIdObject == null)
			{
				return;
			}

			var sourceChatId = sourceChatIdObject as string;
			if (!Text.CompareEx(ViewModel.ChatId, sourceChatId))
			{
				return;
			}

			object timestamp;
			if (!payload.TryGetValue("TIMESTAMP", out timestamp))
			{
				return;
			}

			var messageTimeStamp = Convert.ToDateTime(timestamp);
			// Messages older than the last refresh are dropped, since that refresh already fetched
			// them.
			if (messageTimeStamp < ViewModel.LastRefresh)
			{
				return;
			}

			object messageId;
			// Any missing field drops the whole notification, so no partly filled message is
			// shown.
			if (!payload.TryGetValue("MESSAGEID", out messageId))
			{
				return;
			}

			object messageDescription;
			if (!payload.TryGetValue("MESSAGE", out messageDescription))
			{
				return;
			}
			object channelCode;
			if (!payload.TryGetValue("CHANNELCODE", out channelCode))
			{
				return;
			}
			object channelName;
			if (!payload.TryGetValue("CHANNELNAME", out channelName))
			{
				return;
			}
			object icon;
			if (!payload.TryGetValue("ICON", out icon))
			{
				return;
			}
			var newMessage = new MessageViewModel
				             {
					             Id = messageId.ToString(),
					             ChatId = sourceChatId,
					             TimeStamp = messageTimeStamp,
					             Description = messageDescription.ToString(),
					             ChannelCode = channelCode.ToString(),
					             ChannelName = channelName.ToString(),
								 Icon = icon.ToString()
				             };

			object commandResult;
			// The command result is applied before the duplicate check, so the bot's command state
			// updates even if the message is already listed.
			if (payload.TryGetValue("COMMANDRESULT", out commandResult))
			{
				var commandRequestResult = JsonConvert.DeserializeObject<CommandRequestResult>(commandResult.ToString(), new JsonDateTimeConverter());
				ViewModel.ProcessCommandState(commandRequestResult);
			}

			// Keeps Elements sorted by time: the new message goes in front of the first newer one.
			// For stored times 10:00 and 10:05, a 10:03 message lands at index 1, and an Id that
			// matches an earlier element stops the insert.
			for (var i = 0; i < ViewModel.Elements.Count; i++)
			{
				var message = ViewModel.Elements[i] as MessageViewModel;
				if (message.Id == newMessage.Id)
				{
					return;
				}
				if (message.TimeStamp > newMessage.TimeStamp)
				{
					ViewModel.Elements.Insert(i, newMessage);
					scrollToBottom(false);
					return;
				}
			}
			// No stored message is newer, so the new one goes at the end.
			ViewModel.Elements.Add(newMessage);
			scrollToBottom(false);
		}

		#endregion

		#region -- Listener --

		private DataTemplate onItemAppeared(object item)
		{
			var message = item as MessageViewModel;
			if (message == null)
			{
				// Items that are not MessageViewModel get the incoming template.
				return Resources["IncomingDataTemplate"] as DataTemplate;
			}

			return Text.CompareEx(message.ChannelCode, Settings.CurrentChannelCode)

				? Resources["OutgoingDataTemplate"] as DataTemplate
				: Resources["IncomingDataTemplate"] as DataTemplate;
		}

		private void onMessageAppearing(object sender, ItemVisibilityEventArgs arguments)
		{
			// Item visibility events keep _toScollOnLoad true only while the newest message is
			// visible.
			if (arguments.Item == LastMessage)
			{
				_toScollOnLoad = true;
			}
		}

		private void onMessageDisappearing(object sender, ItemVisibilityEventArgs arguments)
		{
			if (arguments.Item == LastMessage)
			{
				_toScollOnLoad = false;
			}
		}

		private void onItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// The selection is cleared at once so no row stays highlighted and the same row can be
			// selected again; the keyboard is hidden too.
			MessagesListView.SelectedItem = null;
			MessageEntry.TextEntry.Unfocus();
		}

		#endregion

		~SignalRChatPage()
		{
			// Removes the network subscription made in OnLoaded, which OnDisappearing keeps.
			MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "NetworkReachableChanged");
		}
	}
}
