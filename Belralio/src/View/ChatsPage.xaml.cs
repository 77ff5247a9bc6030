/*
 * Shows the user's chats from ViewModel.Elements and keeps that list current from MessagingCenter
 * messages and incoming notifications. Tapping a row pushes a cached chat page, unless a
 * SignalRChatPage is already on top of the navigation stack. The toolbar item opens a page for
 * creating a chat. Once loaded, the page refreshes the list, then subscribes to messages for chat
 * creation, sent and received messages, deletion and leaving, which refresh, reorder or remove
 * entries. The finalizer removes these subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Resources;
using Common.Core.Model;
using Common.Core.Properties;
using Common.Core.ViewModel;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Repository;
using Common.Core.Tools.RequestHandling;
using Common.Core.Tools;
using Common.Core;
using Common.Core.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Belralio.Tools;
using Common.Core.Interfaces;
using Belralio.Helpers;
using MR.Gestures;

namespace Belralio.View
{
    public partial class ChatsPage
    {
        /// <summary>
        /// Builds a new list on each read, with two tips: one for chats and one for chat bots.
        /// </summary>
        protected override List<TipInfo> Tips
        {
            get
            {
                return new List<TipInfo>
                {
                    new TipInfo
                    {
                        Title = BelralioResources.ChatsCaps,
                        Description = BelralioResources.DescriptionChat
                    },
                    new TipInfo
                    {
                        Title = BelralioResources.ChatBotsCaps,
                        Description = BelralioResources.DescriptionChatBot
                    }
                };
            }
        }

        public ChatsPage()
        {
            InitializeComponent();

            // Only ChatViewModel selections navigate, and the stack check stops a second chat page
            // from being pushed over an open one, for example after a quick double tap.
            ChatsListView.ItemSelected += (sender, arguments) =>
            {
                if (arguments.SelectedItem is ChatViewModel selected)
                {
                    var page = Navigation.NavigationStack.LastOrDefault();
                    if (page == null || !(page is SignalRChatPage))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The page comes from ChatPageCache, indexed by the selected view
                            // model, rather than being built here.
                            Navigation.PushAsync(ChatPageCache.Instance[selected]);
                        });
                    }
                }

                // Clearing the selection lets the same row be tapped again, because ItemSelected
                // fires only when the selection changes. The null selection this raises fails the
                // type check above and is ignored.
                ChatsListView.SelectedItem = null;
            };

            // The item shows the Search text but opens chat creation through addChat.
            var addItem = new ToolbarItem
            {
                Text = BelralioResources.Search,
                Icon = "plus.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            addItem.Clicked += addChat;
            ToolbarItems.Add(addItem);
        }
        
        protected override async void OnLoaded()
        {
            base.OnLoaded();

            // Subscriptions are registered only after this delay and the first refresh, so
            // messages published before then are not handled by this page.
            await Task.Delay(TimeSpan.FromSeconds(0.5));

            await ViewModel.RefreshElements();
            
            // Both subscriptions use the name "ChatCreated" but different argument types, so
            // MessagingCenter keeps them apart. This one always refreshes, while the bool variant
            // refreshes only when the value is true.
            MessagingCenter.Subscribe<ApplicationBase>(this, "ChatCreated", async (sender) =>
            {
                await ViewModel.RefreshElements();
            });

            MessagingCenter.Subscribe<ApplicationBase, bool>(this, "ChatCreated", async (sender, isConnected) =>
            {
                if (isConnected)
                {
                    await ViewModel.RefreshElements();
                }
            });

            // Moves the chat to the top. Any entry with the same ChatId is removed first, so each
            // chat appears once. If no entry matches, the sender is simply added at the top.
            MessagingCenter.Subscribe<ChatViewModel>(this, "MessageSent", (sender) =>
            {
                var removeChat = ViewModel.Elements.FirstOrDefault(p => p.ChatId == sender.ChatId);

                if (removeChat != null)
                {
                    ViewModel.Elements.Remove(removeChat);
                }
                    
                ViewModel.Elements.Insert(0, sender);
            });
              
            MessagingCenter.Subscribe<ChatViewModel>(this, "MessageReceived", (sender) =>
            {
                // The match is by ChatId because the sender may be a different instance from the
                // listed one. The listed entry is replaced by the sender at the top.
                var removeChat = ViewModel.Elements.FirstOrDefault(p => p.ChatId == sender.ChatId);

                if (removeChat != null)
                {
                    ViewModel.Elements.Remove(removeChat);
                }

                ViewModel.Elements.Insert(0, sender);
            });
            
            MessagingCenter.Subscribe<ChatViewModel>(this, "DeleteChat", async (sender) =>
            {
                // The chat is deleted on the server under the current channel code. The list entry
                // is removed only if RequestHandler reports no error.
                var result = await ChatRepository.DeleteChat(Settings.CurrentChannelCode, sender.ChatId);

                var errorParameters = new RequestHandlingParameters
                {
                    RequestResult = result,
                    DefaultErrorMessage = Common.Core.Properties.Resources.CannotDeleteDialog
                };
                var errorHandler = RequestHandler.HandleRequestResult(errorParameters);

                if (!errorHandler.HasError)
                {
                    // Unlike the other handlers, this removes the sender object itself rather than
                    // an entry matched by ChatId.
                    ViewModel.Elements.Remove(sender);
                }
            });
            
            // Leaving only changes the local list, with no server call. If no entry has this
            // ChatId, nothing changes.
            MessagingCenter.Subscribe<ChatViewModel>(this, "LeftChat", (sender) =>
            {
                var chatToRemove = ViewModel.Elements.FirstOrDefault(chat => chat.ChatId == sender.ChatId);
                if (chatToRemove != null)
                {
                    ViewModel.Elements.Remove(chatToRemove);
                } 
            });
        }

        protected override void OnIncomingPayload(NotificationPayload notification)
        {
            base.OnIncomingPayload(notification);

            // Ignored unless the payload holds a non-blank CHATID that matches a listed chat. The
            // matching entry keeps its place in the list. Its timestamp is the device's local time
            // when the notification arrives.
            if (notification.Action == Actions.MessageIncome && notification.Message != null)
            {
                var payload = notification.Payload;
                string chatId = null;
                if (payload.ContainsKey("CHATID"))
                {
                    chatId = Convert.ToString(payload["CHATID"]);
                }

                if (string.IsNullOrWhiteSpace(chatId))
                {
                    return;
                }

                var chat = ViewModel.Elements.FirstOrDefault(vm => vm.ChatId == chatId);
                if (chat == null)
                {
                    return;
                }

                chat.LastMessageText = notification.Message;
                chat.LastMessageTimeStamp = DateTime.Now;
            }
        }

        private void addChat(object sender, EventArgs args)
        {
            // Navigation is queued onto the main thread.
            Device.BeginInvokeOnMainThread((() =>
            {
                Navigation.PushAsync(new CreateChatPage());
            }));
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the page. Each "ChatCreated" variant has
        /// to be unsubscribed with its own type arguments.
        /// </summary>
        ~ChatsPage()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "ChatCreated");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageReceived");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "LeftChat");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "DeleteChat");
            MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "ChatCreated");
        }
    }
}
