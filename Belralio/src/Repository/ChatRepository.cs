/*
 * Wraps each messenger chat and channel operation as one call to WebServiceHelper.Execute, passing
 * a fixed method name and an anonymous payload and returning that task unawaited. No state is kept
 * between calls, so callers supply the chat id and the acting channel code each time. Channel
 * codes are upper-cased with ?.ToUpper(), which uses the current culture and turns a null code
 * into a null field instead of throwing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;
using Belralio.Model;
using Belralio.Model.Messanger;

namespace Belralio.Repository
{
  public static class ChatRepository
  {
    public static Task<ChatsRequestResult> GetChats(string currentChannelCode)
    {
      return WebServiceHelper.Execute<ChatsRequestResult>(
        "MESSANGER.CHATS.RETRIEVE",
        new
        {
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    /// <summary>
    /// The upper-cased channel goes with the result count and the raw search text; only the channel
    /// is normalized, so the search text keeps its case.
    /// </summary>
    public static Task<ChannelsRequestResult> GetChannels(string currentChannelCode, int count, string searchString)
    {
      return WebServiceHelper.Execute<ChannelsRequestResult>(
        "MESSANGER.CHANNELS.GET",
        new
        {
          COUNT = count,
          CONTENT = searchString,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    /// <summary>
    /// The members list is sent as given, with no copying or de-duplication here, alongside the
    /// theme and the isDialog flag.
    /// </summary>
    public static Task<AddChatResult> CreateChat(string currentChannelCode, string theme, List<string> members, bool isDialog)
    {
      return WebServiceHelper.Execute<AddChatResult>(
        "MESSANGER.CHATS.ADD",
        new
        {
          CHANNEL = currentChannelCode?.ToUpper(),
          THEME = theme,
          MEMBERS = members,
          IS_DIALOG = isDialog
        }
      );
    }

    /// <summary>
    /// Takes chatId first, unlike most methods here, and sends no channel code at all.
    /// </summary>
    public static Task<RequestResult> ChangeTheme(string chatId, string theme)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.CHANGETHEME",
        new
        {
          ID = chatId,
          THEME = theme
        }
      );
    }

    /// <summary>
    /// Parameter order is chatId then channel code, the reverse of the methods below; both are
    /// strings, so swapping them compiles silently.
    /// </summary>
    public static Task<RequestResult> LeaveChat(string chatId, string currentChannelCode)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.LEAVE",
        new
        {
          ID = chatId,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    public static Task<RequestResult> SubscribeNotifications(string currentChannelCode, string chatId)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.NOTIFY",
        new
        {
          CHANNEL = currentChannelCode?.ToUpper(),
          ID = chatId
        }
      );
    }

    public static Task<RequestResult> UnSubscribeNotifications(string currentChannelCode, string chatId)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.UNNOTIFY",
        new
        {
          CHANNEL = currentChannelCode?.ToUpper(),
          ID = chatId
        }
      );
    }

    /// <summary>
    /// The full members list is sent as given; this method does no diffing against the current
    /// members.
    /// </summary>
    public static Task<RequestResult> ChangeMembers(string currentChannelCode, string chatId, List<string> members)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHATS.CHANGEMEMBERS",
        new
        {
          ID = chatId,
          MEMBERS = members,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    public static Task<RequestResult> DeleteChat(string currentChannelCode, string chatId)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.DELETE",
        new
        {
          ID = chatId,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    /// <summary>
    /// EnterChat and ExitChat send identical payloads and differ only in the method name.
    /// </summary>
    public static Task<RequestResult> EnterChat(string currentChannelCode, string chatId)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.ENTER",
        new
        {
          ID = chatId,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    public static Task<RequestResult> ExitChat(string currentChannelCode, string chatId)
    {
      return WebServiceHelper.Execute<RequestResult>(
        "MESSANGER.CHAT.EXIT",
        new
        {
          ID = chatId,
          CHANNEL = currentChannelCode?.ToUpper()
        }
      );
    }

    /// <summary>
    /// Both the acting channel and the bot's channel are upper-cased independently.
    /// </summary>
    public static Task<CommandInfoRequestResult> RetrieveCommands(string currentChannelCode, string botChannelCode)
    {
      return WebServiceHelper.Execute<CommandInfoRequestResult>(
        "MESSANGER.BOT.COMMAND.GET",
        new
        {
          CHANNEL = currentChannelCode?.ToUpper(),
          BOTCHANNEL = botChannelCode?.ToUpper()
        }
      );
    }

    /// <summary>
    /// Sends the code as FOLLOWER rather than CHANNEL, and reuses ChannelsRequestResult for the
    /// result.
    /// </summary>
    public static Task<ChannelsRequestResult> GetFollowing(string channelFollower)
    {
      return WebServiceHelper.Execute<ChannelsRequestResult>(
        "MESSANGER.CHANNELS.GETF",
        new
        {
          FOLLOWER = channelFollower?.ToUpper()
        }
      );
    }
  }
}
