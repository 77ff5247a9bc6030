/*
 * Fetches, sends and deletes chat messages and runs bot commands, each through one
 * WebServiceHelper.Execute call with an anonymous payload. Send and TryExecuteCommand are thin
 * forwards to their SR-named counterparts, so both names reach the same server methods. Channel
 * and bot codes are upper-cased with ?.ToUpper(), keeping nulls null.
 */
using Common.Core;
using Common.Core.Model;
using Belralio.Model;
using Belralio.Model.Messanger;
using System;
using System.Threading.Tasks;

namespace Belralio.Repository
{
    public static class MessagesRepository
    {
        /// <summary>
        /// GetNext and GetPrevious send the same TIME, CHANNEL and ID payload and differ only in
        /// the method name.
        /// </summary>
        public static Task<MessagesRequestResult> GetNext(string currentChannelCode, string chatId, DateTime time)
        {
            return WebServiceHelper.Execute<MessagesRequestResult>(
                "MESSANGER.MESSAGE.GETNEXT",
                new {
                    TIME = time,
                    CHANNEL = currentChannelCode?.ToUpper(),
                    ID = chatId
                }
            );
        }

        public static Task<MessagesRequestResult> GetPrevious(string currentChannelCode, string chatId, DateTime time)
        {
            return WebServiceHelper.Execute<MessagesRequestResult>(
                "MESSANGER.MESSAGE.GETPREVIOUS",
                new
                {
                    TIME = time,
                    CHANNEL = currentChannelCode?.ToUpper(),
                    ID = chatId
                }
            );
        }

        /// <summary>
        /// Forwards unchanged; changing the send path there changes it for every Send caller.
        /// </summary>
        public static Task<AddMessageResult> Send(string currentChannelCode, string chatId, string content)
        {
            return SendSignalR(currentChannelCode, chatId, content);
        }

        public static Task<AddMessageResult> SendSignalR(string currentChannelCode, string chatId, string content)
        {
            // The chat id goes out as CHATID here, while the other chat methods use ID.
            return WebServiceHelper.Execute<AddMessageResult>(
                "MESSANGER.MESSAGE.SR.ADD",
                new
                {
                    CONTENT = content,
                    CHANNEL = currentChannelCode?.ToUpper(),
                    CHATID = chatId
                }
            );
        }

        /// <summary>
        /// Takes chatId first and sends it as ID with the message id as MESSAGE; no channel code is
        /// sent.
        /// </summary>
        public static Task<RequestResult> DeleteMessage(string chatId, string messageId)
        {
            return WebServiceHelper.Execute<RequestResult>(
                "MESSANGER.MESSAGE.DELETE",
                new
                {
                    ID = chatId,
                    MESSAGE = messageId
                }
            );
        }

        /// <summary>
        /// Forwards unchanged to the SR variant.
        /// </summary>
        public static Task<CommandRequestResult> TryExecuteCommand(
            string currentChannelCode, string botChannelCode, string commandCode, string chatId, string content)
        {
            return TryExecuteCommandSignalR(currentChannelCode, botChannelCode, commandCode, chatId, content);
        }

        /// <summary>
        /// Both the acting and the bot channel codes are upper-cased; the command code and content
        /// are sent as given.
        /// </summary>
        public static Task<CommandRequestResult> TryExecuteCommandSignalR(
            string currentChannelCode, string botChannelCode, string commandCode, string chatId, string content)
        {
            return WebServiceHelper.Execute<CommandRequestResult>(
                "MESSANGER.BOT.COMMAND.SR.EXEC",
                new
                {
                    CONTENT = content,
                    CHANNEL = currentChannelCode?.ToUpper(),
                    BOTCHANNEL = botChannelCode?.ToUpper(),
                    COMMANDCODE = commandCode,
                    ID = chatId
                }
            );
        }

        /// <summary>
        /// Needs only the chat id and returns the same CommandRequestResult type as command
        /// execution.
        /// </summary>
        public static Task<CommandRequestResult> RetrieveLastCommandResult(string chatId)
        {
            return WebServiceHelper.Execute<CommandRequestResult>(
                "MESSANGER.BOT.COMMAND.LAST",
                new
                {
                    ID = chatId
                }
            );
        }
    }
}
