// The in-memory Telegram behind the TdLib stand-in: one account (phone, login code and password
// are settings), users, private chats, messages and files. A try or test adds users with
// AddUser and posts incoming messages with PostMessage / PostFile.
using System;
using System.Collections.Generic;
using Directory = System.IO.Directory;
using Path = System.IO.Path;
using File = TdLib.TdApi.File;
using System.Linq;
using static TdLib.TdApi;

namespace TdLib
{
    public static class TelegramStandIn
    {
        public static string Phone { get; set; } = "79001234567";
        public static string Code { get; set; } = "12345";
        /// <summary>The two-step password; empty turns the password step off.</summary>
        public static string Password { get; set; } = "secret";
        public static User Me { get; } = new User { Id = 1, FirstName = "Test", LastName = "Account", PhoneNumber = "79001234567", Usernames = new Usernames { ActiveUsernames = new[] { "test_account" } } };
        /// <summary>Proxies the clients added, in order.</summary>
        public static List<Proxy> Proxies { get; } = new List<Proxy>();

        private static readonly object sync = new object();
        private static readonly Dictionary<long, User> users = new Dictionary<long, User>();
        private static readonly List<Message> messages = new List<Message>();
        private static readonly Dictionary<int, byte[]> files = new Dictionary<int, byte[]>();
        private static readonly List<Session> sessions = new List<Session>();
        private static int nextMessageId = 1, nextFileId = 1;

        /// <summary>Forgets the users, messages, files and proxies and restores the default login.</summary>
        public static void Reset()
        {
            lock (sync) { users.Clear(); messages.Clear(); files.Clear(); Proxies.Clear(); users[Me.Id] = Me; }
            Phone = "79001234567"; Code = "12345"; Password = "secret";
        }

        static TelegramStandIn() { users[Me.Id] = Me; }

        public static User AddUser(long id, string firstName, string lastName, string username, string phone)
        {
            var user = new User { Id = id, FirstName = firstName, LastName = lastName, PhoneNumber = phone, Usernames = new Usernames { ActiveUsernames = string.IsNullOrEmpty(username) ? new string[0] : new[] { username } } };
            lock (sync) users[id] = user;
            return user;
        }

        /// <summary>The user sends the account a text in their private chat (its id is the user's).</summary>
        public static Message PostMessage(long fromUserId, string text) =>
            Post(fromUserId, new MessageContent.MessageText { Text = new FormattedText { Text = text } });

        /// <summary>The user sends the account a document.</summary>
        public static Message PostFile(long fromUserId, string fileName, byte[] content, string caption = "")
        {
            File file;
            lock (sync) file = NewFile(content);
            return Post(fromUserId, new MessageContent.MessageDocument { Document = new Document { FileName = fileName, DocumentValue = file }, Caption = new FormattedText { Text = caption } });
        }

        private static File NewFile(byte[] content)
        {
            int id = nextFileId++;
            files[id] = content;
            return new File { Id = id, Size = content.Length };
        }

        private static Message Post(long fromUserId, MessageContent content)
        {
            Message message;
            Session[] ready;
            lock (sync)
            {
                message = new Message { Id = nextMessageId++, ChatId = fromUserId, Date = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), SenderId = new MessageSender.MessageSenderUser { UserId = fromUserId }, Content = content };
                messages.Add(message);
                ready = sessions.Where(s => s.State is AuthorizationState.AuthorizationStateReady).ToArray();
            }
            foreach (var session in ready) session.Client.Raise(new Update.UpdateNewMessage { Message = message });
            return message;
        }

        /// <summary>The messages of a chat, oldest first.</summary>
        public static Message[] History(long chatId)
        {
            lock (sync) return messages.Where(m => m.ChatId == chatId).ToArray();
        }

        internal static Session Open(TdClient client)
        {
            var session = new Session(client);
            lock (sync) sessions.Add(session);
            return session;
        }

        internal static void Close(Session session)
        {
            lock (sync) sessions.Remove(session);
        }

        private static Chat PrivateChat(long userId)
        {
            var user = users[userId];
            return new Chat { Id = user.Id, Title = (user.FirstName + " " + user.LastName).Trim() };
        }

        internal class Session
        {
            internal Session(TdClient client) { Client = client; }
            internal TdClient Client { get; }
            internal AuthorizationState State { get; private set; } = new AuthorizationState.AuthorizationStateWaitTdlibParameters();
            private string databaseDirectory;

            private static Exception Fail(int code, string message) => new TdException(new Error { Code = code, Message = message });

            internal TdApi.Object Execute(Function function)
            {
                switch (function)
                {
                    case GetAuthorizationState _: return State;
                    case SetTdlibParameters p:
                        databaseDirectory = p.DatabaseDirectory;
                        Directory.CreateDirectory(databaseDirectory);
                        // A database of an account that logged in before starts logged in.
                        State = System.IO.File.Exists(Path.Combine(databaseDirectory, "session")) ? (AuthorizationState)new AuthorizationState.AuthorizationStateReady() : new AuthorizationState.AuthorizationStateWaitPhoneNumber();
                        return new Ok();
                    case SetAuthenticationPhoneNumber p:
                        if (p.PhoneNumber != Phone) throw Fail(400, "PHONE_NUMBER_INVALID");
                        State = new AuthorizationState.AuthorizationStateWaitCode { CodeInfo = new AuthenticationCodeInfo { PhoneNumber = p.PhoneNumber } };
                        return new Ok();
                    case CheckAuthenticationCode p:
                        if (p.Code != Code) throw Fail(400, "PHONE_CODE_INVALID");
                        return LoggedIn(Password.Length > 0 ? new AuthorizationState.AuthorizationStateWaitPassword() : null);
                    case CheckAuthenticationPassword p:
                        if (p.Password != Password) throw Fail(400, "PASSWORD_HASH_INVALID");
                        return LoggedIn(null);
                    case AddProxy p:
                        var proxy = new Proxy { Id = Proxies.Count + 1, Server = p.Server, Port = p.Port, IsEnabled = p.Enable, Type = p.Type };
                        lock (sync) Proxies.Add(proxy);
                        return proxy;
                    case Close _:
                        State = new AuthorizationState.AuthorizationStateClosed();
                        return new Ok();
                }
                if (!(State is AuthorizationState.AuthorizationStateReady)) throw Fail(401, "Unauthorized");
                lock (sync)
                {
                    switch (function)
                    {
                        case GetMe _: return Me;
                        case GetUser p: return users.TryGetValue(p.UserId, out var user) ? user : throw Fail(404, "User not found");
                        case SearchUserByPhoneNumber p: return users.Values.FirstOrDefault(u => u.PhoneNumber == p.PhoneNumber) ?? throw Fail(404, "Not Found");
                        case SearchPublicChat p:
                            var named = users.Values.FirstOrDefault(u => u.Usernames.ActiveUsernames.Any(n => string.Equals(n, p.Username.TrimStart('@'), StringComparison.OrdinalIgnoreCase)));
                            return named != null ? PrivateChat(named.Id) : throw Fail(400, "USERNAME_NOT_OCCUPIED");
                        case GetChat p: return users.ContainsKey(p.ChatId) ? PrivateChat(p.ChatId) : throw Fail(400, "Chat not found");
                        case CreatePrivateChat p: return users.ContainsKey(p.UserId) ? PrivateChat(p.UserId) : throw Fail(400, "User not found");
                        case SendMessage p:
                            if (!users.ContainsKey(p.ChatId)) throw Fail(400, "Chat not found");
                            var text = ((InputMessageContent.InputMessageText)p.InputMessageContent).Text;
                            var message = new Message { Id = nextMessageId++, ChatId = p.ChatId, MessageThreadId = p.MessageThreadId, IsOutgoing = true, Date = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), SenderId = new MessageSender.MessageSenderUser { UserId = Me.Id }, Content = new MessageContent.MessageText { Text = text } };
                            messages.Add(message);
                            return message;
                        case DownloadFile p:
                            if (!files.TryGetValue(p.FileId, out var content)) throw Fail(400, "File not found");
                            string path = Path.Combine(databaseDirectory, "files", p.FileId.ToString());
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            System.IO.File.WriteAllBytes(path, content);
                            return new File { Id = p.FileId, Size = content.Length, Local = new LocalFile { Path = path, IsDownloadingCompleted = true } };
                    }
                }
                throw Fail(400, "Method not supported: " + function.GetType().Name);
            }

            private TdApi.Object LoggedIn(AuthorizationState next)
            {
                State = next ?? new AuthorizationState.AuthorizationStateReady();
                if (State is AuthorizationState.AuthorizationStateReady) System.IO.File.WriteAllText(Path.Combine(databaseDirectory, "session"), Me.Id.ToString());
                return new Ok();
            }
        }
    }
}
