/*
 * Displays one chat's message list, entry box and rows of quick-reply and bot-command buttons, and
 * connects them to a ChatViewModel in both directions. During construction the page adds toolbar
 * actions and gives the view model delegates that read and set the entry text. OnLoaded then
 * enables pull-to-load-older and, for a dialog with a bot member, fetches the bot's command list
 * for suggestions and buttons. While the page is visible, MessagingCenter subscriptions made in
 * OnAppearing and removed in OnDisappearing let the view model and the app push buttons, scroll
 * requests, taps and incoming links here. Incoming message notifications for this chat trigger a
 * refresh only while _isPageActive is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using RequestHandling = Common.Core.Tools.RequestHandling;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.Repository;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatPage : ChatPageXaml
	{
		/// <summary>
		/// True while the last message is on screen, as kept by onMessageAppearing and
		/// onMessageDisappearing; readNewMessages uses it to decide whether a grown list should
		/// follow to the bottom.
		/// </summary>
		bool _toScollOnLoad;
		/// <summary>
		/// Cleared in OnDisappearing and set again in OnAppearing, so notifications that arrive
		/// while another page covers this one do not refresh it.
		/// </summary>
		bool _isPageActive = true;
		/// <summary>
		/// The first bot member of a dialog, found in initialize; when it is null, OnLoaded turns
		/// off command suggestions.
		/// </summary>
		ChatMemberViewModel _botChannel;

		public ChatPage()
		{
			initialize();
		}

		public ChatPage(ChatViewModel chat)
			: base(chat)
		{
			initialize();

			// toolbar
			if (!ViewModel.IsDialog)
			{
				ToolbarItems.Add(new ToolbarItem
				{
					Command = new Command(async () =>
					{
						string answer = await DisplayActionSheet(
							Belralio.Resources.BelralioResources.LeaveQuestion,
							Belralio.Resources.BelralioResources.Cancel,
							Belralio.Resources.BelralioResources.LeaveChat);
						if (answer != Belralio.Resources.BelralioResources.LeaveChat)
							return;

						var result = await ChatRepository.LeaveChat(ViewModel.ChatId, Settings.CurrentChannelCode);
						var requestHandlingResult = RequestHandler.HandleRequestResult(
							new RequestHandling.RequestHandlingParameters
							{
								RequestResult = result
							});
						if (requestHandlingResult.HasError)
							return;

						MessagingCenter.Send(ViewModel, "LeftChat");
						await Navigation.PopAsync();
					}),
					Icon = "ic_exit.png",
					Text = Belralio.Resources.BelralioResources.LeaveChat
				});
			}

			var menuItem =
				new ToolbarItem { Text = Belralio.Resources.BelralioResources.Settings, Icon = "more.png" };
			// Dialogs offer a single toggle whose label reflects the current subscription, so
			// choosing it flips IsNotificationSubscribed; Cancel or dismissing leaves it
			// unchanged. Group chats open the settings page instead.
			if (chat.IsDialog)
			{
				menuItem.Clicked += async (sender, args) =>
				{
					var action = await DisplayActionSheet(
						Belralio.Resources.BelralioResources.ChooseAction,
						Belralio.Resources.BelralioResources.Cancel,
						destruction: null,
						ViewModel.IsNotificationSubscribed
							? Belralio.Resources.BelralioResources.DoNotReceiveNotifications
							: Belralio.Resources.BelralioResources.ReceiveNotifications);
					if (action == Belralio.Resources.BelralioResources.DoNotReceiveNotifications)
						ViewModel.IsNotificationSubscribed = false;
					else if (action == Belralio.Resources.BelralioResources.ReceiveNotifications)
						ViewModel.IsNotificationSubscribed = true;
				};
			}
			else
			{
				menuItem.Clicked += (sender, args) =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							Navigation.PushAsync(new ChatSettingsPage(ViewModel));
						});
					};
			}

			ToolbarItems.Add(menuItem);

            // hide section with buttons, when user focused on entry
			MessageEntry.Focused += (sender, args) =>
			{
				ViewModel.KeyboardSectionCommand.Execute(null);
			};
		}


        // commands

        public List<CommandInfo> CommandInfos { get; set; }

        /// <summary>
        /// Quick-reply buttons from the view model use the same strings for the label and the sent
        /// text.
        /// </summary>
        private void fillOptions(List<List<string>> options)
		{
			fillStackWithButtons(ButtonsStack, ButtonsScroll, options, options);
		}

		/// <summary>
		/// Turns CommandInfos into button rows. Commands without arguments are grouped by Row and
		/// placed by Column, while each command with arguments gets its own row plus one row per
		/// argument. Labels show Info and the sent text is the slash-prefixed Code. Example: A(row
		/// 1, col 2), B(row 1, col 1), C(row 2, args x and y) gives label rows [B, A], [C], [C x],
		/// [C y].
		/// </summary>
		private void fillCommandButtons()
		{
            if (CommandInfos == null || !CommandInfos.Any())
			{
				CommandButtonsStack.Children.Clear();
			    return;
			}

            int index = 0;
            int? previousRow = null;
            var commandNames = new List<List<string>>();
            var commandCodes = new List<List<string>>();

            // Row and Column are treated as 1-based, and entries with either set to 0 are skipped.
            // OrderBy is stable, so commands sharing a row keep their list order before column
            // insertion.
            var orderedCommands = CommandInfos
                .OrderBy(command => command.Row)
                .Where(commandInfo => commandInfo.Row != 0 && commandInfo.Column != 0);

            foreach (var commandInfo in orderedCommands)
            {
                if (commandInfo.Arguments == null || commandInfo.Arguments.All(string.IsNullOrEmpty))
				{
				    // A new row starts whenever Row differs from that of the last argument-free
				    // command. Argument commands do not move index, so a later argument-free
				    // command with the same Row still joins that earlier row.
				    if (previousRow != commandInfo.Row)
				    {
				        index = commandNames.Count;
				        previousRow = commandInfo.Row;
				        commandNames.Insert(index, new List<string>());
				        commandCodes.Insert(index, new List<string>());
				    }

                    // Math.Min clamps the insert position to the row's current size, so columns
                    // arriving out of order or with gaps never throw. In the example, A (col 2)
                    // goes to position 0 of an empty row, and B (col 1) is then inserted before
                    // it.
                    commandNames[index].Insert(Math.Min(commandInfo.Column - 1, commandNames[index].Count), $"{commandInfo.Info}");
                    commandCodes[index].Insert(Math.Min(commandInfo.Column - 1, commandCodes[index].Count), $"/{commandInfo.Code}");
                }
                else
                {
                    commandNames.Add(new List<string>());
                    commandCodes.Add(new List<string>());

					var optionName = commandNames.LastOrDefault();
					var optionCode = commandCodes.LastOrDefault();
                    if (!optionName.Any())
					{
                        optionName.Add($"{commandInfo.Info}");
						optionCode.Add($"/{commandInfo.Code}");
					}
                    else
					{
                        commandNames.LastOrDefault().Insert(commandInfo.Column - 1, $"{commandInfo.Info}");
						commandCodes.LastOrDefault().Insert(commandInfo.Column - 1, $"/{commandInfo.Code}");
					}
						
                    // Each argument gets a full-width row whose sent text is the command code
                    // followed by a space and the argument.
                    foreach (var argument in commandInfo.Arguments)
					{
                        commandNames.Add(new List<string>());
                        commandNames.LastOrDefault().Add($"{commandInfo.Info} {argument}");
                        commandCodes.Add(new List<string>());
                        commandCodes.LastOrDefault().Add($"/{commandInfo.Code} {argument}");
					}
                        
			    }
            }

			fillStackWithButtons(CommandButtonsStack, CommandButtonsScroll, commandNames, commandCodes);
		}

        /// <summary>
        /// Rebuilds buttonsStack with one two-column Grid per row. optionNames supplies the button
        /// labels and options, at the same indices, supplies the text sent on tap, so both must
        /// have matching shapes.
        /// </summary>
        private void fillStackWithButtons(StackLayout buttonsStack, VisualElement buttonScroll, IReadOnlyList<List<string>> optionNames, List<List<string>> options)
        {
            buttonsStack.Children.Clear();
            if (options == null || !options.Any())
            {
                ButtonsStack.Children.Clear();
                return;
            }

            // Each row counts as 45 units, capped at three rows: 2 rows give 90, and 5 rows give
            // 135, with the rest reached by scrolling.
            buttonScroll.HeightRequest = optionNames.Count <= 3 ? optionNames.Count * 45 : 135;

            for (var rowIndex = 0; rowIndex < optionNames.Count; rowIndex++)
            {
                var rowButtons = optionNames[rowIndex];

                var rowGrid = new Grid { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var column = 0;
                for (var columnIndex = 0; columnIndex < rowButtons.Count; columnIndex++)
                {
                    var button = new Button { Text = rowButtons[columnIndex], BackgroundColor = Color.FromHex("#E4E7EB"), TextColor = Color.FromHex("#65676A") };

                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            button.HeightRequest = 35;
                            break;
                        default:
                            button.HeightRequest = 40;
                            break;
                    }

                    // Copies of the loop indices are captured so each button sends its own option
                    // rather than the final loop values.
                    var innerI = rowIndex;
                    var innerJ = columnIndex;
                    button.Command = new Command(() =>
					{
	                    ViewModel.SendMessage(options[innerI][innerJ]);

                    });
                    button.BindingContext = ViewModel;
                    rowGrid.Children.Add(button, column++, 0);

                    // A lone button in a row spans both columns to fill the width.
                    if (rowButtons.Count == 1)
                        Grid.SetColumnSpan(button, 2);
                }

                buttonsStack.Children.Add(rowGrid);
            }

            // Dropping focus hides the keyboard so the new buttons are visible.
            MessageEntry.TextEntry.Unfocus();
        }

		/// <summary>
		/// Shared by both constructors; InitializeComponent must run before the named controls are
		/// touched.
		/// </summary>
		void initialize()
		{
			InitializeComponent();

            // Kept hidden until OnLoaded has found a bot channel.
            ViewModel.IsMessageAnswerSwitcherVisible = false;

            MessagesListView.ItemTemplate = new DataTemplateSelector { Selector = onItemAppeared }.Template;

            var buttonHeight = 40;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    buttonHeight = 30;
                    break;
                case Device.Android:
                    KeyboardSectionButton.WidthRequest =
                        ButtonsSectionButton.WidthRequest =
                        BarcodeSectionButton.WidthRequest =
                        CommandSectionButton.WidthRequest = 40;
                    break;
            }

            KeyboardSectionButton.HeightRequest =
                ButtonsSectionButton.HeightRequest =
                BarcodeSectionButton.HeightRequest =
                CommandSectionButton.HeightRequest = buttonHeight;

            // The view model reads and replaces the entry text only through these two delegates,
            // so it never references the control.
            ViewModel.OutGoingMessage = () =>
            {
                return MessageEntry.TextEntry.Text;
            };

		    ViewModel.SetMessageText = newText =>
		    {
                MessageEntry.TextEntry.Text = newText;
		    };

		    // Command suggestions apply only when talking to a bot, so group chats disable context
		    // help right away.
		    if (ViewModel.IsDialog)
		    {
		        _botChannel = ViewModel.Members.FirstOrDefault(channel => channel.IsBot);
		    }
		    else
		    {
		        MessageEntry.ContextHelpEnabled = false;
		    }
        }
		
		/// <summary>
		/// The half-second wait runs before the refresh command and the bot setup are attached.
		/// </summary>
		protected override async void OnLoaded()
		{
			base.OnLoaded();
		    await Task.Delay(TimeSpan.FromSeconds(0.5));
			MessagesListView.RefreshCommand = new Command(async () =>
			{
				// The current top message is remembered so that, after older messages are
				// prepended, the list scrolls back to it instead of jumping.
				var firstMessageCache = FirstMessage;
				MessagesListView.IsRefreshing = true;

				if (ViewModel.HasMoreData)
				{
					await ViewModel.LoadPrevious();
				}

				MessagesListView.IsRefreshing = false;

                MessagesListView.ScrollTo(firstMessageCache, ScrollToPosition.Start, false);
			});

		    // Fetching suggestions for "/" pulls the bot's full command list, which also feeds
		    // CommandInfos for fillCommandButtons when ShowCommandButtons arrives.
		    if (_botChannel != null)
		    {
		        ViewModel.IsMessageAnswerSwitcherVisible = true;

		        var commandContextHelpViewModel = new CommandHelpViewModel(_botChannel.Code);
		        MessageEntry.ViewModel = commandContextHelpViewModel;
                await commandContextHelpViewModel.GetSuggestionsInner("/");
                CommandInfos = commandContextHelpViewModel.CommandInfos;

		        // Picking a suggestion sends the command at once instead of inserting it into the
		        // entry, then clears the suggestion context and hides the keyboard.
		        MessageEntry.SuggestionSelected += (sender, selectedItem) =>
		        {
		            var commandInfo = selectedItem as CommandInfo;

		            if (commandInfo != null)
                        ViewModel.SendMessage($"/{commandInfo.Code}");

                    MessageEntry.ViewModel.ClearContext();

                    MessageEntry.TextEntry.Unfocus();
		        };

                ViewModel.RefreshCommandState();
            }
            else
            {
                MessageEntry.ContextHelpEnabled = false;
            }
        }

		public object FirstMessage => ViewModel.Elements.FirstOrDefault();

	    public object LastMessage => ViewModel.Elements.LastOrDefault();

	    /// <summary>
	    /// Scrolls without animation before subscribing. Each Subscribe here is paired with an
	    /// Unsubscribe in OnDisappearing using the same message name and type arguments; a mismatch
	    /// would leave handlers attached or drop messages.
	    /// </summary>
	    protected override void OnAppearing()
		{
            scrollToBottom(isFirstLaunch: true);

			base.OnAppearing();
			_isPageActive = true;

			MessagingCenter.Subscribe<ChatViewModel>(this, "ShowCommandButtons",
				model =>
				{
					// Message callbacks may come from a background thread, so button building is
					// posted to the main thread.
					Device.BeginInvokeOnMainThread(fillCommandButtons);
				});

            MessagingCenter.Subscribe<MessageViewModel>(this, "MessageTapped", async model =>
			{
			    string answer;
			    // Own messages in a bot dialog can be deleted; every other message can only be
			    // answered. A deleted message is removed from the list only after the server
			    // request succeeds.
			    if (model.ChannelCode.CompareEx(Settings.CurrentChannelCode) && ViewModel.IsDialog &&
			        ViewModel.Members.Any(member => member.IsBot))
			        answer = await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
			            Belralio.Resources.BelralioResources.Cancel, Belralio.Resources.BelralioResources.Delete);
			    else
			        answer = await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
			            Belralio.Resources.BelralioResources.Cancel, null, Belralio.Resources.BelralioResources.Answer);

				if (answer == Belralio.Resources.BelralioResources.Delete)
				{
					var deleteResult = await MessagesRepository.DeleteMessage(model.ChatId, model.Id);
					var requestHandlingResult = RequestHandler.HandleRequestResult(
						new RequestHandling.RequestHandlingParameters
						{
							RequestResult = deleteResult
						});
					if (requestHandlingResult.HasError)
						return;

					ViewModel.Elements.Remove(model);
				}
				else if (answer == Belralio.Resources.BelralioResources.Answer &&
				         !(MessageEntry.TextEntry.Text ?? string.Empty).StartsWith($"@{model.ChannelCode?.ToLower()}"))
				{
					// Prefixes the entry with a lower-cased @mention and a comma, unless it
					// already starts with that mention, so repeated taps do not stack mentions.
					MessageEntry.TextEntry.Text = $"@{model.ChannelCode?.ToLower()}, {MessageEntry.TextEntry.Text}";
					MessageEntry.TextEntry.Unfocus();
				}
			});

			MessagingCenter.Subscribe<ChatViewModel>(this, "MessageSent", sender =>
			{
				MessageEntry.TextEntry.Text = string.Empty;
				MessageEntry.TextEntry.Unfocus();
			});

			MessagingCenter.Subscribe<ChatViewModel>(this, "ScrollChatToBottom", sender =>
			{
				scrollToBottom(isFirstLaunch: false);
			});

			MessagingCenter.Subscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved", (sender, options) =>
			{
				Device.BeginInvokeOnMainThread(() => fillOptions(options));
			});

			MessagingCenter.Subscribe<ApplicationBase, Uri>(this, "IncomingUrl",
				async (sender, uri) =>
				{
					// Handles links whose host is sendmessage and which carry content and chatId
					// query values. Links for other chats are ignored, and the short wait lets the
					// page settle before sending.
					var query = HttpUtility.ParseQueryString(uri.Query);

					if (!uri.Host.CompareEx("sendmessage")) return;

					string content;
                    string chatId;
					if (query.TryGetValue("content", out content) &&
                        query.TryGetValue("chatId", out chatId) &&					 
                        chatId == ViewModel.ChatId)
					{
					    await Task.Delay(TimeSpan.FromSeconds(0.5));
						ViewModel.SendMessage(content);
					}
				});
		}

        /// <summary>
        /// Called for incoming notifications. previousCount is taken before the refresh, so the
        /// second check can see growth: the list follows to the bottom only on first launch, when
        /// it was empty, or when the last message was visible and the count changed. Afterwards the
        /// last message's text and time are copied to the view model, or HasMessages is cleared if
        /// the list is empty.
        /// </summary>
        private async void readNewMessages(bool firstLaunch)
        {
            var previousCount = ViewModel.Elements.Count;
            var toScroll = firstLaunch || previousCount == 0;

            if (ViewModel.Elements.Count != 0 &&
                (toScroll || (_toScollOnLoad && previousCount != ViewModel.Elements.Count)))
            {
                scrollToBottom(firstLaunch);
            }

            await ViewModel.RefreshElements();
            
            if (ViewModel.Elements.Count != 0 && (toScroll || (_toScollOnLoad && previousCount != ViewModel.Elements.Count)))
            {
                Device.BeginInvokeOnMainThread(() => scrollToBottom(firstLaunch));
            }

            var lastMessage = LastMessage as MessageViewModel;
            if (lastMessage != null)
            {
                ViewModel.LastMessageText = lastMessage.Description;
                ViewModel.LastMessageTimeStamp = lastMessage.TimeStamp;
            }
            else
            {
                ViewModel.HasMessages = false;
            }
        }

        /// <summary>
        /// Animates only for later scrolls; the first scroll on appearing jumps straight to the
        /// last message.
        /// </summary>
        void scrollToBottom(bool isFirstLaunch)
		{
            if(LastMessage != null)
                MessagesListView.ScrollTo(LastMessage, ScrollToPosition.Start, !isFirstLaunch);
		}

		protected override void OnDisappearing()
		{
            base.OnDisappearing();

			_isPageActive = false;

			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ShowCommandButtons");
			MessagingCenter.Unsubscribe<MessageViewModel>(this, "MessageTapped");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ScrollChatToBottom");
			MessagingCenter.Unsubscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved");
			MessagingCenter.Unsubscribe<ApplicationBase, Uri>(this, "IncomingUrl");
		}

		/// <summary>
		/// Filters in order: the page is active, the action is a message, and CHATID is present and
		/// matches this chat. The shown notification is then cancelled. A refresh is skipped when
		/// the payload TIMESTAMP, converted to local time, is before LastRefresh, since that
		/// message is already loaded.
		/// </summary>
		protected override void OnIncomingPayload(NotificationPayload notification)
		{
			base.OnIncomingPayload(notification);

		    if (!_isPageActive) return;

			if (notification.Action != Actions.MessageIncome) return;

			object chatId = null;
			if (!(notification.Payload?.TryGetValue("CHATID", out chatId) == true && chatId != null)) return;
			if (!ViewModel.ChatId.CompareEx(chatId as string)) return;

            CrossLocalNotifications.Current.Cancel(notification.Id);

			object timeStamp;
            if (!notification.Payload.TryGetValue("TIMESTAMP", out timeStamp)) return;
			if (Convert.ToDateTime(timeStamp).ToLocalTime() < ViewModel.LastRefresh)
				return;

            readNewMessages(firstLaunch: false);
		}

        #region Events

        /// <summary>
        /// Used as the template selector: messages whose channel code matches the current channel
        /// use the outgoing template, and everything else, including non-message items, uses the
        /// incoming one.
        /// </summary>
        private DataTemplate onItemAppeared(object item)
        {
            var messageModel = item as MessageViewModel;

            if (messageModel != null && messageModel.ChannelCode.CompareEx(Settings.CurrentChannelCode))
                return (DataTemplate)Resources["OutgoingDataTemplate"];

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
        /// Clearing the selection keeps rows from staying highlighted and lets the same row be
        /// tapped again.
        /// </summary>
        void onItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
            MessageEntry.TextEntry.Unfocus();
        }
	    #endregion
	}
}
