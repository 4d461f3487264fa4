using System.IO;
using TdLib;
using static TdLib.TdApi;

namespace Telegram;

/// <summary>
/// Wraps one Telegram user account through TDLib. It logs in by answering the authorization
/// states with WindowUserAuthorized (phone, code, password), queues incoming messages for the
/// caller to poll, and shapes its public calls like ClassBot's.
/// </summary>
public class ClassClient
{
    private TdClient Client;
    private readonly string RootPath;
    private readonly ClassProxy cProxy;
    private readonly System.Collections.Generic.SynchronizedCollection<ClientMessage> ReceivedMessages = new();

    public User Me { get; private set; }
    public string Username => Me?.GetUsername() ?? "Unknown";
    public bool IsConnected => Client != null && Me != null;
    /// <summary>Seconds one TDLib request may take.</summary>
    public int Timeout { get; set; } = 15;
    public int ApiId { get; set; }
    public string ApiHash { get; set; } = "";

    public ClassClient()
    {
        RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "telegram", "client");
        Directory.CreateDirectory(RootPath);
        SimpleLogger.Logger.LoggerHandlerManager.AddHandler(new SimpleLogger.Logging.Handlers.FileLoggerHandler(new SimpleLogger.Logging.Formatters.SimpleLoggerFormatter(), "telegram_client.log", RootPath, 3, 10000000));
        cProxy = new ClassProxy();
    }

    /// <summary>
    /// Sends one request and waits for its answer; a TDLib error or the timeout throws.
    /// </summary>
    public T SendWaiter<T>(TdApi.Function function) where T : TdApi.Object
    {
        var task = Client.ExecuteAsync((TdApi.Function<T>)function);
        try
        {
            if (!task.Wait(TimeSpan.FromSeconds(Timeout))) throw new TimeoutException($"{function.GetType().Name}: timeout");
        }
        catch (AggregateException ex)
        {
            throw ex.InnerException;
        }
        return task.Result;
    }

    /// <summary>
    /// Logs in: each authorization state is answered in turn, the windows asking the user for the
    /// phone, the code and the password. A refused answer asks again; Cancel ends with an error.
    /// </summary>
    public TLResult CreateConnection(int timeout)
    {
        try
        {
            if (timeout > 1) Timeout = timeout;
            CloseConnection();
            Client = new TdClient();
            Client.UpdateReceived += Client_UpdateReceived;
            ApplyProxy();
            while (true)
            {
                var state = SendWaiter<AuthorizationState>(new GetAuthorizationState());
                try
                {
                    switch (state)
                    {
                        case AuthorizationState.AuthorizationStateWaitTdlibParameters:
                            SendWaiter<Ok>(new SetTdlibParameters { DatabaseDirectory = Path.Combine(RootPath, "db"), ApiId = ApiId, ApiHash = ApiHash });
                            break;
                        case AuthorizationState.AuthorizationStateWaitPhoneNumber:
                            SendWaiter<Ok>(new SetAuthenticationPhoneNumber { PhoneNumber = Ask(w => w.ShowDialogPhone(), w => w.user_phone) });
                            break;
                        case AuthorizationState.AuthorizationStateWaitCode:
                            SendWaiter<Ok>(new CheckAuthenticationCode { Code = Ask(w => w.ShowDialogCode(), w => w.auth_code) });
                            break;
                        case AuthorizationState.AuthorizationStateWaitPassword:
                            SendWaiter<Ok>(new CheckAuthenticationPassword { Password = Ask(w => w.ShowDialogPassword(), w => w.auth_password) });
                            break;
                        case AuthorizationState.AuthorizationStateReady:
                            Me = SendWaiter<User>(new GetMe());
                            return TLResult.Success();
                        default:
                            throw new InvalidOperationException("Authorization state " + state.GetType().Name);
                    }
                }
                catch (TdException ex)
                {
                    // A refused phone, code or password leaves the state as it was, so the same
                    // window asks again.
                    SimpleLogger.Logger.Log("Authorization: " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            CloseConnection();
            return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
        }
    }

    /// <summary>
    /// Shows one step of the login window and returns what the user entered; Cancel throws.
    /// </summary>
    private static string Ask(Action<WindowUserAuthorized> show, Func<WindowUserAuthorized, string> answer)
    {
        BravaRex.Program.AvaloniaInitialize();
        var window = new WindowUserAuthorized();
        show(window);
        if (window.DialogResult != "OK") throw new OperationCanceledException("Authorization cancelled");
        return answer(window);
    }

    private void ApplyProxy()
    {
        var proxy = cProxy.GetWebProxy("https://core.telegram.org");
        if (proxy is null) return;
        ProxyType type = proxy.IsHTTP ? new ProxyType.ProxyTypeHttp { Username = proxy.Username, Password = proxy.Password }
            : proxy.IsSOCKS ? new ProxyType.ProxyTypeSocks5 { Username = proxy.Username, Password = proxy.Password }
            : new ProxyType.ProxyTypeMtproto { Secret = proxy.Password };
        SendWaiter<TdApi.Proxy>(new AddProxy { Server = proxy.Address, Port = proxy.Port, Enable = true, Type = type });
        SimpleLogger.Logger.Log($"Proxy set: {proxy}");
    }

    public void CloseConnection()
    {
        try
        {
            if (Client is null) return;
            SendWaiter<Ok>(new Close());
        }
        catch
        {
        }
        Client?.Dispose();
        Client = null;
        Me = null;
    }

    private void Client_UpdateReceived(object sender, TdApi.Update update)
    {
        try
        {
            if (update is TdApi.Update.UpdateNewMessage u && !u.Message.IsOutgoing)
            {
                var from = u.Message.SenderId is MessageSender.MessageSenderUser s ? SendWaiter<User>(new GetUser { UserId = s.UserId }) : null;
                var chat = SendWaiter<Chat>(new GetChat { ChatId = u.Message.ChatId });
                ReceivedMessages.Add(new ClientMessage(u.Message, from, Me, chat));
            }
        }
        catch (Exception ex)
        {
            SimpleLogger.Logger.Log(ex);
        }
    }

    /// <summary>
    /// The oldest message not yet read, or null.
    /// </summary>
    public ClientMessage? GetReceivedMessage()
    {
        try
        {
            if (ReceivedMessages.Count == 0) return null;
            var msg = ReceivedMessages[0];
            ReceivedMessages.RemoveAt(0);
            return msg;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A user by "@username", phone number or numeric id; null when Telegram knows none.
    /// </summary>
    public CacheItem? FindUser(string value)
    {
        try
        {
            if (long.TryParse(value, out var id) && !value.StartsWith("+"))
            {
                try { return new CacheItem(this, value, SendWaiter<User>(new GetUser { UserId = id })); }
                catch (TdException) { }
            }
            if (value.StartsWith("@"))
            {
                var chat = SendWaiter<Chat>(new SearchPublicChat { Username = value.TrimStart('@') });
                return new CacheItem(this, value, SendWaiter<User>(new GetUser { UserId = chat.Id }));
            }
            return new CacheItem(this, value, SendWaiter<User>(new SearchUserByPhoneNumber { PhoneNumber = value.ToFormatPhoneNumber() }));
        }
        catch (Exception ex)
        {
            SimpleLogger.Logger.Log("FindUser " + value + ": " + ex.GetMessage());
            return null;
        }
    }

    public TLResult SendText(string chatid2username, string text)
    {
        try
        {
            var item = FindUser(chatid2username);
            var chat = item?.Chat;
            if (chat == null) return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: Chat not found: " + chatid2username);
            var msg = SendWaiter<Message>(new SendMessage { ChatId = chat.Id, InputMessageContent = new InputMessageContent.InputMessageText { Text = new FormattedText { Text = text } } });
            return TLResult.Success(new ClientMessage(msg, Me, item.User, chat));
        }
        catch (Exception ex)
        {
            return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
        }
    }

    /// <summary>
    /// Saves the message's document, photo (largest size), video or animation to filename.
    /// </summary>
    public TLResult DownloadFile(ClientMessage message, string filename)
    {
        try
        {
            var file = message.GetDocument()?.DocumentValue ?? message.GetPhoto()?.Sizes.LastOrDefault()?.Photo
                ?? message.GetVideo()?.VideoValue ?? message.GetAnimation()?.AnimationValue;
            if (file == null) return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: The message has no file");
            var local = SendWaiter<TdApi.File>(new DownloadFile { FileId = file.Id, Priority = 1, Synchronous = true });
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            System.IO.File.Copy(local.Local.Path, filename, true);
            return TLResult.Success();
        }
        catch (Exception ex)
        {
            return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
        }
    }
}
