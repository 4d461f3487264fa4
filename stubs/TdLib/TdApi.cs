// Stand-in for the TDLib .NET binding (TDLib, TDLib.Api and tdlib.native are not served): the
// TdLib.TdApi types and members that the Telegram user client calls, and a TdClient that carries
// out its requests against TelegramStandIn, a plain in-memory Telegram (one account, users, chats,
// messages and files) instead of Telegram's servers.
using System.Threading.Tasks;

namespace TdLib
{
    public static class TdApi
    {
        public abstract class Object { }
        public abstract class Function : Object { }
        public abstract class Function<TResult> : Function where TResult : Object { }

        public class Ok : Object { }
        public class Error : Object
        {
            public int Code { get; set; }
            public string Message { get; set; }
        }

        public class AuthenticationCodeInfo : Object
        {
            public string PhoneNumber { get; set; }
        }

        public abstract class AuthorizationState : Object
        {
            public class AuthorizationStateWaitTdlibParameters : AuthorizationState { }
            public class AuthorizationStateWaitPhoneNumber : AuthorizationState { }
            public class AuthorizationStateWaitCode : AuthorizationState
            {
                public AuthenticationCodeInfo CodeInfo { get; set; }
            }
            public class AuthorizationStateWaitPassword : AuthorizationState
            {
                public string PasswordHint { get; set; }
            }
            public class AuthorizationStateReady : AuthorizationState { }
            public class AuthorizationStateClosed : AuthorizationState { }
        }

        public abstract class Update : Object
        {
            public class UpdateNewMessage : Update
            {
                public Message Message { get; set; }
            }
        }

        public class Usernames : Object
        {
            public string[] ActiveUsernames { get; set; } = new string[0];
            public string[] DisabledUsernames { get; set; } = new string[0];
            public string EditableUsername { get; set; } = "";
        }

        public class User : Object
        {
            public long Id { get; set; }
            public string FirstName { get; set; } = "";
            public string LastName { get; set; } = "";
            public Usernames Usernames { get; set; }
            public string PhoneNumber { get; set; } = "";
        }

        public class Chat : Object
        {
            public long Id { get; set; }
            public string Title { get; set; } = "";
        }

        public abstract class MessageSender : Object
        {
            public class MessageSenderUser : MessageSender
            {
                public long UserId { get; set; }
            }
        }

        public class Message : Object
        {
            public long Id { get; set; }
            public long ChatId { get; set; }
            public long MessageThreadId { get; set; }
            public int Date { get; set; }
            public bool IsOutgoing { get; set; }
            public MessageSender SenderId { get; set; }
            public MessageContent Content { get; set; }
        }

        public class FormattedText : Object
        {
            public string Text { get; set; } = "";
        }

        public class LocalFile : Object
        {
            public string Path { get; set; } = "";
            public bool IsDownloadingCompleted { get; set; }
        }

        public class File : Object
        {
            public int Id { get; set; }
            public long Size { get; set; }
            public LocalFile Local { get; set; } = new LocalFile();
        }

        public class Document : Object
        {
            public string FileName { get; set; } = "";
            public File DocumentValue { get; set; }
        }

        public class PhotoSize : Object
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public File Photo { get; set; }
        }

        public class Photo : Object
        {
            public PhotoSize[] Sizes { get; set; } = new PhotoSize[0];
        }

        public class Video : Object
        {
            public string FileName { get; set; } = "";
            public File VideoValue { get; set; }
        }

        public class Animation : Object
        {
            public string FileName { get; set; } = "";
            public File AnimationValue { get; set; }
        }

        public class Audio : Object
        {
            public string FileName { get; set; } = "";
            public File AudioValue { get; set; }
        }

        public abstract class MessageContent : Object
        {
            public class MessageText : MessageContent { public FormattedText Text { get; set; } }
            public class MessageDocument : MessageContent { public Document Document { get; set; } public FormattedText Caption { get; set; } }
            public class MessagePhoto : MessageContent { public Photo Photo { get; set; } public FormattedText Caption { get; set; } }
            public class MessageVideo : MessageContent { public Video Video { get; set; } public FormattedText Caption { get; set; } }
            public class MessageAnimation : MessageContent { public Animation Animation { get; set; } public FormattedText Caption { get; set; } }
            public class MessageAudio : MessageContent { public Audio Audio { get; set; } public FormattedText Caption { get; set; } }
        }

        public abstract class InputMessageContent : Object
        {
            public class InputMessageText : InputMessageContent { public FormattedText Text { get; set; } }
        }

        public abstract class ProxyType : Object
        {
            public class ProxyTypeHttp : ProxyType { public string Username { get; set; } public string Password { get; set; } }
            public class ProxyTypeSocks5 : ProxyType { public string Username { get; set; } public string Password { get; set; } }
            public class ProxyTypeMtproto : ProxyType { public string Secret { get; set; } }
        }

        public class Proxy : Object
        {
            public int Id { get; set; }
            public string Server { get; set; }
            public int Port { get; set; }
            public bool IsEnabled { get; set; }
            public ProxyType Type { get; set; }
        }

        public class SetTdlibParameters : Function<Ok>
        {
            public string DatabaseDirectory { get; set; }
            public int ApiId { get; set; }
            public string ApiHash { get; set; }
        }
        public class GetAuthorizationState : Function<AuthorizationState> { }
        public class SetAuthenticationPhoneNumber : Function<Ok> { public string PhoneNumber { get; set; } }
        public class CheckAuthenticationCode : Function<Ok> { public string Code { get; set; } }
        public class CheckAuthenticationPassword : Function<Ok> { public string Password { get; set; } }
        public class AddProxy : Function<Proxy>
        {
            public string Server { get; set; }
            public int Port { get; set; }
            public bool Enable { get; set; }
            public ProxyType Type { get; set; }
        }
        public class GetMe : Function<User> { }
        public class GetUser : Function<User> { public long UserId { get; set; } }
        public class SearchPublicChat : Function<Chat> { public string Username { get; set; } }
        public class SearchUserByPhoneNumber : Function<User> { public string PhoneNumber { get; set; } }
        public class GetChat : Function<Chat> { public long ChatId { get; set; } }
        public class CreatePrivateChat : Function<Chat>
        {
            public long UserId { get; set; }
            public bool Force { get; set; }
        }
        public class SendMessage : Function<Message>
        {
            public long ChatId { get; set; }
            public long MessageThreadId { get; set; }
            public InputMessageContent InputMessageContent { get; set; }
        }
        public class DownloadFile : Function<File>
        {
            public int FileId { get; set; }
            public int Priority { get; set; }
            public bool Synchronous { get; set; }
        }
        public class Close : Function<Ok> { }
    }

    /// <summary>A TDLib request that came back as an error.</summary>
    public class TdException : System.Exception
    {
        public TdException(TdApi.Error error) : base(error.Message) { Error = error; }
        public TdApi.Error Error { get; }
    }

    /// <summary>
    /// One TDLib client: requests go to the in-memory Telegram; new messages for its account
    /// arrive through UpdateReceived.
    /// </summary>
    public class TdClient : System.IDisposable
    {
        public event System.EventHandler<TdApi.Update> UpdateReceived;

        internal TelegramStandIn.Session Session { get; }

        public TdClient() { Session = TelegramStandIn.Open(this); }

        internal void Raise(TdApi.Update update) => UpdateReceived?.Invoke(this, update);

        public Task<TResult> ExecuteAsync<TResult>(TdApi.Function<TResult> function) where TResult : TdApi.Object =>
            Task.Run(() => (TResult)Session.Execute(function));

        public void Dispose() => TelegramStandIn.Close(Session);
    }
}
