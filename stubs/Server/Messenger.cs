// Stand-in: the maker's web service — MESSANGER.* (chats, messages, post comments, bots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class Chat
    {
        public string Id { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Initiator { get; set; }
        public bool IsDialog { get; set; }
        public List<string> Members { get; set; } = new List<string>();
        /// <summary>Members that get notifications of this chat.</summary>
        public List<string> Notify { get; set; } = new List<string>();
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>A chat message, or a comment when ChatId is a post's id.</summary>
    public class Message
    {
        public string Id { get; set; }
        public string ChatId { get; set; }
        public string Channel { get; set; }
        public string Content { get; set; }
        public double Ago { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// A bot command. Without Ask it answers at once with Answer; with Ask it asks (MessageType "T" text with Options,
    /// "B" barcode, "I" integer, "D" decimal) and Answer replies to the next plain message. In Answer "{0}" is the
    /// argument or reply, "{commands}" the command list, "{time}" the current time.
    /// </summary>
    public class BotCommand
    {
        public string Bot { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public List<string> Arguments { get; set; } = new List<string>();
        public string Ask { get; set; }
        public string MessageType { get; set; }
        public List<List<string>> Options { get; set; }
        public string Restrictions { get; set; }
        public string Placeholder { get; set; }
        public string Answer { get; set; }
    }

    /// <summary>What a bot waits for in one chat.</summary>
    public class BotState
    {
        public string Pending { get; set; }
        public string ForwardId { get; set; }
    }

    public partial class Store
    {
        public const int MessagePageSize = 20;

        public List<Chat> Chats { get; private set; } = new List<Chat>();
        public List<Message> Messages { get; private set; } = new List<Message>();
        public List<BotCommand> BotCommands { get; private set; } = new List<BotCommand>();
        public Dictionary<string, BotState> BotStates { get; } = new Dictionary<string, BotState>();

        private void LoadMessenger(JsonObject seed)
        {
            Chats = Seed<Chat>(seed, "Chats");
            Chats.ForEach(ch =>
            {
                ch.Time = MinutesAgo(ch.Ago);
                ch.Members = ch.Members.Select(Code).ToList();
                ch.Notify = ch.Notify.Select(Code).ToList();
            });
            Messages = Seed<Message>(seed, "Messages");
            Messages.ForEach(m =>
            {
                m.Time = MinutesAgo(m.Ago);
                m.Channel = Code(m.Channel);
            });
            BotCommands = Seed<BotCommand>(seed, "BotCommands");
        }

        public Chat ChatById(string id) => Chats.FirstOrDefault(ch => ch.Id == id);

        private void RegisterMessenger()
        {
            Add("MESSANGER.CHATS.RETRIEVE", true, c =>
            {
                var me = Code(c.S("CHANNEL"));
                return Ok(("CHATS", Chats.Where(ch => ch.Members.Contains(me)).Select(ch => ChatJson(ch, me))
                    .OrderByDescending(json => (DateTime)json["LMTS"]).ToList()));
            });
            Add("MESSANGER.CHANNELS.GET", true, c =>
            {
                var me = Code(c.S("CHANNEL"));
                var text = c.S("CONTENT")?.Trim();
                var found = Channels.Where(ch => ch.Code != me && ch.Messaging &&
                                                 (string.IsNullOrEmpty(text) || Has(ch.Name, text) || Has(ch.Code, Code(text))));
                return ChannelPage(found.OrderBy(ch => ch.Name).Skip(c.I("COUNT")).Take(ChannelPageSize), me, ChannelPageSize);
            });
            Add("MESSANGER.CHANNELS.GETF", true, c =>
                ChannelPage(Follows.Where(f => f.Follower == Code(c.S("FOLLOWER"))).Select(f => Ch(f.Following)), c.S("FOLLOWER"), 100));
            Add("MESSANGER.CHATS.ADD", true, AddChat);
            Add("MESSANGER.CHAT.CHANGETHEME", true, c =>
            {
                var chat = MyChat(c, c.User.Channels.Select(Code).FirstOrDefault(code => ChatById(c.S("ID"))?.Members.Contains(code) == true));
                if (chat == null)
                {
                    return Fail("The chat was deleted");
                }
                chat.Theme = c.S("THEME");
                return Ok();
            });
            Add("MESSANGER.CHAT.LEAVE", true, c =>
            {
                var chat = MyChat(c, c.S("CHANNEL"));
                if (chat == null)
                {
                    return Fail("The chat was deleted");
                }
                chat.Members.Remove(Code(c.S("CHANNEL")));
                chat.Notify.Remove(Code(c.S("CHANNEL")));
                if (chat.Members.Count == 0)
                {
                    RemoveChat(chat);
                }
                return Ok();
            });
            Add("MESSANGER.CHAT.DELETE", true, c =>
            {
                var chat = MyChat(c, c.S("CHANNEL"));
                if (chat == null)
                {
                    return Fail("The chat cannot be deleted");
                }
                RemoveChat(chat);
                return Ok();
            });
            Add("MESSANGER.CHAT.NOTIFY", true, c => ChatNotify(c, true));
            Add("MESSANGER.CHAT.UNNOTIFY", true, c => ChatNotify(c, false));
            Add("MESSANGER.CHAT.ENTER", true, c => MyChat(c, c.S("CHANNEL")) == null ? Fail("The chat was deleted") : Ok());
            Add("MESSANGER.CHAT.EXIT", true, c => MyChat(c, c.S("CHANNEL")) == null ? Fail("The chat was deleted") : Ok());
            Add("MESSANGER.CHATS.CHANGEMEMBERS", true, c =>
            {
                var me = Code(c.S("CHANNEL"));
                var chat = MyChat(c, me);
                if (chat == null || chat.IsDialog)
                {
                    return Fail("The members of this chat cannot be changed");
                }
                var members = new[] { me }.Concat((c.A("MEMBERS") ?? new JsonArray()).Select(m => Code(Call.Text(m))))
                    .Where(code => Ch(code) != null).Distinct().ToList();
                if (members.Count < 2)
                {
                    return Fail("A chat needs at least two members");
                }
                chat.Notify.RemoveAll(code => !members.Contains(code));
                chat.Notify.AddRange(members.Where(code => !chat.Members.Contains(code)));
                chat.Members = members;
                return Ok();
            });

            Add("MESSANGER.MESSAGE.GETPREVIOUS", true, c => MessagePage(c, true));
            Add("MESSANGER.MESSAGE.GETNEXT", true, c => MessagePage(c, false));
            Add("MESSANGER.MESSAGE.SR.ADD", true, c => WithMessage(AddMessage(c)));
            Add("MESSANGER.MESSAGE.DELETE", true, c =>
            {
                var message = Messages.FirstOrDefault(m => m.Id == c.S("MESSAGE") && m.ChatId == c.S("ID"));
                if (message == null || !OwnChannel(c, message.Channel))
                {
                    return Fail("Only your own messages can be deleted");
                }
                Messages.Remove(message);
                return Ok();
            });

            Add("MESSANGER.BOT.COMMAND.GET", true, c => new Dictionary<string, object>
            {
                ["SUCCESS"] = true,
                ["COMMANDS"] = BotCommands.Where(b => Code(b.Bot) == Code(c.S("BOTCHANNEL"))).Select(b => new Dictionary<string, object>
                {
                    ["CODE"] = b.Code,
                    ["DESCRIPTION"] = b.Description,
                    ["ROW"] = b.Row,
                    ["COLUMN"] = b.Column,
                    ["ARGUMENTS"] = b.Arguments
                }).ToList()
            });
            Add("MESSANGER.BOT.COMMAND.SR.EXEC", true, c => WithMessage(ExecuteBotCommand(c)));
            Add("MESSANGER.BOT.COMMAND.LAST", true, c =>
            {
                var chat = ChatById(c.S("ID"));
                if (chat == null || !chat.Members.Any(code => OwnChannel(c, code)))
                {
                    return Fail("The chat was deleted");
                }
                BotStates.TryGetValue(chat.Id, out var state);
                var last = Messages.Where(m => m.ChatId == chat.Id).OrderByDescending(m => m.Time).FirstOrDefault();
                return CommandResult(last, Messages.FirstOrDefault(m => m.Id == state?.ForwardId), state);
            });
        }

        /// <summary>The client reads MESSAGE of every reply to a sent message, so a refusal carries an empty one.</summary>
        private static object WithMessage(object result)
        {
            var reply = (Dictionary<string, object>)result;
            if (!reply.ContainsKey("MESSAGE"))
            {
                reply["MESSAGE"] = new Dictionary<string, object>();
            }
            return reply;
        }

        private Chat MyChat(Call c, string channel)
        {
            var chat = ChatById(c.S("ID"));
            return chat != null && OwnChannel(c, channel) && chat.Members.Contains(Code(channel)) ? chat : null;
        }

        private void RemoveChat(Chat chat)
        {
            Chats.Remove(chat);
            Messages.RemoveAll(m => m.ChatId == chat.Id);
            BotStates.Remove(chat.Id);
        }

        private object ChatNotify(Call c, bool on)
        {
            var chat = MyChat(c, c.S("CHANNEL"));
            if (chat == null)
            {
                return Fail("The chat was deleted");
            }
            chat.Notify.Remove(Code(c.S("CHANNEL")));
            if (on)
            {
                chat.Notify.Add(Code(c.S("CHANNEL")));
            }
            return Ok();
        }

        public Dictionary<string, object> ChatJson(Chat chat, string viewer)
        {
            var other = chat.IsDialog ? Ch(chat.Members.FirstOrDefault(m => m != Code(viewer))) : null;
            var last = Messages.Where(m => m.ChatId == chat.Id).OrderByDescending(m => m.Time).FirstOrDefault();
            return new Dictionary<string, object>
            {
                ["ID"] = chat.Id,
                ["ICON"] = other?.Icon ?? chat.Icon,
                ["ICHANNEL"] = chat.Initiator,
                ["THEME"] = string.IsNullOrEmpty(chat.Theme) && other != null ? other.Name : chat.Theme,
                ["LMESSAGE"] = last?.Content,
                ["NOTIFY"] = chat.Notify.Contains(Code(viewer)),
                ["LMTS"] = last?.Time ?? chat.Time,
                ["ISDIALOG"] = chat.IsDialog,
                ["MEMBERS"] = Ok(("CHATMEMBERS", chat.Members.Select(Ch).Where(ch => ch != null).Select(ch => new Dictionary<string, object>
                {
                    // Members go out in lower case, as the client keeps the channels it compares them with.
                    ["CHANNEL"] = ch.Code.ToLowerInvariant(),
                    ["CHANNELNAME"] = ch.Name,
                    ["ICON"] = ch.Icon,
                    ["ISBOT"] = ch.IsBot
                }).ToList()))
            };
        }

        private object AddChat(Call c)
        {
            var me = Code(c.S("CHANNEL"));
            if (!OwnChannel(c, me))
            {
                return Fail("Not your channel");
            }
            var members = new[] { me }.Concat((c.A("MEMBERS") ?? new JsonArray()).Select(m => Code(Call.Text(m))))
                .Where(code => Ch(code) != null).Distinct().ToList();
            if (members.Count < 2)
            {
                return Fail("A chat needs at least two members");
            }
            var isDialog = c.B("IS_DIALOG");
            if (isDialog && members.Count != 2)
            {
                return Fail("A dialog has two members");
            }
            var chat = isDialog ? Chats.FirstOrDefault(ch => ch.IsDialog && ch.Members.Count == 2 && members.All(ch.Members.Contains)) : null;
            if (chat == null)
            {
                chat = new Chat { Id = NewId("c"), Theme = c.S("THEME"), Initiator = me, IsDialog = isDialog, Members = members, Notify = members.ToList(), Time = Trim(DateTime.Now) };
                Chats.Add(chat);
            }
            return Ok(("ID", chat.Id), ("CHAT", ChatJson(chat, me)));
        }

        public Dictionary<string, object> MessageJson(Message m)
        {
            var channel = Ch(m.Channel) ?? new Channel { Code = m.Channel };
            return new Dictionary<string, object>
            {
                ["ID"] = m.Id,
                ["COLOR"] = channel.Color,
                ["CHATID"] = m.ChatId,
                ["USERID"] = UserOfChannel(m.Channel)?.Id,
                ["CONTENT"] = m.Content,
                ["ICON"] = channel.Icon,
                ["CHANNELNAME"] = channel.Name,
                ["CHANNEL"] = channel.Code,
                ["TIMESTAMP"] = m.Time
            };
        }

        private object MessagePage(Call c, bool previous)
        {
            var id = c.S("ID");
            var chat = ChatById(id);
            if (chat == null && PostById(id) == null)
            {
                return Fail("The chat was deleted");
            }
            if (chat != null && !chat.Members.Contains(Code(c.S("CHANNEL"))))
            {
                return Fail("You are not a member of this chat");
            }
            var time = c.T("TIME");
            var all = Messages.Where(m => m.ChatId == id);
            var page = previous
                ? all.Where(m => IsStart(time) || m.Time < time).OrderByDescending(m => m.Time).Take(MessagePageSize)
                : all.Where(m => IsStart(time) || m.Time > time).OrderByDescending(m => m.Time).Take(IsStart(time) ? MessagePageSize : 100);
            return Ok(("MESSAGES", page.Select(MessageJson).ToList()), ("PAGESIZE", MessagePageSize));
        }

        /// <summary>Stored with a time after every earlier message, so pushes and pages keep their order.</summary>
        private Message NewMessage(string chatId, string channel, string content)
        {
            var time = Trim(DateTime.Now);
            var latest = Messages.Select(m => m.Time).DefaultIfEmpty(DateTime.MinValue).Max();
            var message = new Message { Id = NewId("m"), ChatId = chatId, Channel = Code(channel), Content = content, Time = time > latest ? time : latest.AddMilliseconds(1) };
            Messages.Add(message);
            return message;
        }

        private object AddMessage(Call c)
        {
            var me = Code(c.S("CHANNEL"));
            var content = c.S("CONTENT");
            var chat = ChatById(c.S("CHATID"));
            var post = chat == null ? PostById(c.S("CHATID")) : null;
            if (!OwnChannel(c, me))
            {
                return Fail("Not your channel");
            }
            if (string.IsNullOrWhiteSpace(content))
            {
                return Fail("The message is empty");
            }
            if (chat == null && post == null)
            {
                return Fail("The chat was deleted");
            }
            if (chat != null && !chat.Members.Contains(me))
            {
                return Fail("You are not a member of this chat");
            }
            var message = NewMessage(c.S("CHATID"), me, content);
            if (chat != null)
            {
                PushMessage(chat.Members.Select(code => UserOfChannel(code)?.Id), message, null);
            }
            else
            {
                PushMessage(Users.Where(u => u.Id != c.User.Id).Select(u => u.Id), message, null);
                if (post.Channel != me)
                {
                    var author = Ch(me);
                    Notices.Add(new Notice
                    {
                        Id = Notices.Select(n => n.Id).DefaultIfEmpty(0).Max() + 1, Channel = post.Channel, Header = author?.Name,
                        Content = author?.Name + " commented: " + content, Icon = author?.Icon, HubId = post.Id, Time = message.Time
                    });
                }
            }
            return Ok(("MESSAGE", MessageJson(message)));
        }

        /// <summary>Action MessageIncome with CHATID, MESSAGEID, MESSAGE, CHANNELCODE, CHANNELNAME, ICON, TIMESTAMP (and COMMANDRESULT from a bot).</summary>
        private void PushMessage(IEnumerable<string> userIds, Message message, object commandResult)
        {
            var channel = Ch(message.Channel) ?? new Channel { Code = message.Channel };
            var payload = new Dictionary<string, object>
            {
                ["CHATID"] = message.ChatId,
                ["MESSAGEID"] = message.Id,
                ["MESSAGE"] = message.Content,
                ["CHANNELCODE"] = channel.Code,
                ["CHANNELNAME"] = channel.Name,
                ["ICON"] = channel.Icon ?? string.Empty,
                ["TIMESTAMP"] = message.Time
            };
            if (commandResult != null)
            {
                payload["COMMANDRESULT"] = JsonSerializer.Serialize(commandResult, JsonOptions);
            }
            Push(userIds, "MessageIncome", message.Content, payload);
        }

        private object ExecuteBotCommand(Call c)
        {
            var me = Code(c.S("CHANNEL"));
            var chat = MyChat(c, me);
            var bot = Ch(c.S("BOTCHANNEL"));
            if (chat == null || bot == null || !bot.IsBot || !chat.Members.Contains(bot.Code))
            {
                return Fail("The bot is not in this chat");
            }
            var code = (c.S("COMMANDCODE") ?? string.Empty).Trim().TrimStart('/');
            var argument = c.S("CONTENT") ?? string.Empty;
            var text = code.Length > 0 ? ("/" + code + " " + argument).Trim() : argument;
            if (string.IsNullOrWhiteSpace(text))
            {
                return Fail("The message is empty");
            }
            if (!BotStates.TryGetValue(chat.Id, out var state))
            {
                state = BotStates[chat.Id] = new BotState();
            }
            var commands = BotCommands.Where(b => Code(b.Bot) == bot.Code).ToList();
            var command = code.Length > 0 ? commands.FirstOrDefault(b => Same(b.Code, code)) : commands.FirstOrDefault(b => Same(b.Code, state.Pending));
            string reply;
            if (command == null)
            {
                reply = code.Length > 0 ? "Unknown command /" + code + ". Type /help to see what I can do." : "Type / to see my commands.";
                state.Pending = null;
            }
            else if (code.Length > 0 && command.Ask != null)
            {
                reply = command.Ask;
                state.Pending = command.Code;
            }
            else
            {
                reply = (command.Answer ?? string.Empty).Replace("{0}", argument)
                    .Replace("{time}", DateTime.Now.ToString("HH:mm"))
                    .Replace("{commands}", string.Join("\n", commands.Select(b => "/" + b.Code + " — " + b.Description)));
                state.Pending = null;
            }
            var question = NewMessage(chat.Id, me, text);
            var answer = NewMessage(chat.Id, bot.Code, reply);
            state.ForwardId = answer.Id;
            var result = CommandResult(question, answer, state);
            var members = chat.Members.Select(m => UserOfChannel(m)?.Id).ToList();
            PushMessage(members, question, null);
            PushMessage(members, answer, result);
            return result;
        }

        private Dictionary<string, object> CommandResult(Message message, Message forward, BotState state)
        {
            var pending = state?.Pending == null ? null : BotCommands.FirstOrDefault(b => b.Code == state.Pending);
            return Ok(
                ("MESSAGE", message == null ? null : MessageJson(message)),
                ("FORWARD", forward == null ? null : MessageJson(forward)),
                ("OPTIONS", pending?.Options),
                ("RESTRICTIONS", pending?.Restrictions),
                ("PLACEHOLDER", pending?.Placeholder),
                ("MESSAGETYPE", pending?.MessageType ?? "F"));
        }
    }
}
