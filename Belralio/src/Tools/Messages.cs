/*
 * Defines the app's message keys as string constants, on top of those inherited from the shared
 * Messages class; senders and subscribers match on these exact strings, so each value must stay as
 * spelled, ButtonsRecieved included.
 */
using Common.Core.Tools;

namespace Belralio.Tools
{
    public class Messages:Common.Core.Tools.Messages
    {
        /// <summary>
        /// Keys for changes to the current channel, subscriptions and hubs.
        /// </summary>
        public const string CurrentChannelChanged = "CurrentChannelChanged";
        public const string SubscriptionsChanged = "SubscriptionsChanged";
        public const string HubAdded = "HubAdded";
        public const string HubDeleted = "HubDeleted";

        /// <summary>
        /// Keys for user actions that open screens or act on hubs and channels.
        /// </summary>
        public const string OpenHelpAction = "OpenHelpAction";
        public const string OpenSettingsAction = "OpenSettingsAction";
        public const string OpenFeedbackAction = "OpenFeedbackAction";
        public const string OpenHubAction = "OpenHubAction";
        public const string OpenNotification = "OpenNotification";
        public const string OpenChannelAction = "OpenChannelAction";
        public const string OpenTypedChannels = "OpenTypedChannels";
        public const string OpenFollowersAction = "OpenFollowersAction";
        public const string OpenFollowingAction = "OpenFollowingAction";
        public const string HashtagSearchAction = "HashtagSearchAction";
        public const string QuoteHubAction = "QuoteHubAction";
        public const string DeleteAction = "DeleteAction";
        public const string UnshareAction = "UnshareAction";
        public const string ChooseShareAction = "ChooseShareAction";
        public const string ChangeChannelIconAction = "ChangeChannelIconAction";

        /// <summary>
        /// Keys for chat-level events when a message is tapped or sent and when a chat is deleted.
        /// </summary>
        public const string MessageTapped = "MessageTapped";
        public const string MessageSent = "MessageSent";
        public const string DeleteChat = "DeleteChat";

        public const string MessageReceived = "MessageReceived";
        public const string ScrollChatToBottom = "ScrollChatToBottom";
        public const string ButtonsRecieved = "ButtonsRecieved";
        public const string ShowCommandButtons = "ShowCommandButtons";

        /// <summary>
        /// Keys for edits to and removal of lists.
        /// </summary>
        public const string ListEdited = "ListEdited";
        public const string ListRemoved = "ListRemoved";

        /// <summary>
        /// Keys for creating, opening, leaving and configuring chats.
        /// </summary>
        public const string ChatCreated = "ChatCreated";
        public const string OpenChatAction = "OpenChatAction";
        public const string LeftChat = "LeftChat";
        public const string ChatSettingsContextMenu = "ChatSettingsContextMenu";

		/// <summary>
		/// Declared static readonly rather than const, so its value is read at run time instead of
		/// being copied into code that uses it.
		/// </summary>
		public static readonly string AccessError = "AccessError";
	}
}
