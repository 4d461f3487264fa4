/*
 * Wraps a Telegram.Bot client in a blocking API that returns results instead of throwing.
 * CreateConnection builds the client, optionally through an HTTP proxy, checks the token with
 * GetMe, removes any webhook and starts long polling in the background. The polling handler queues
 * incoming messages and button presses for GetReceivedMessage to take. It also records each
 * sender's chat in a list that is saved to a file per bot id, so later calls can name a target by
 * username. Each send or edit method resolves the target with CreateChatId, waits on the library
 * call, and retries through CheckForRetry with a budget taken from NumberAttempts. Every method
 * that talks to Telegram, and the chat file, needs the Client that only CreateConnection sets.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Polling;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace Telegram
{
    /// <summary>
    /// One instance holds one bot connection at a time. The polling callbacks run on other threads
    /// and share ReceivedMessages and ListChats with the public methods, which is why both are
    /// synchronized collections.
    /// </summary>
    public class ClassBot
    {
        /// <summary>
        /// Null until CreateConnection succeeds, and set back to null by CloseConnection or by a
        /// failed connect. Most methods use it without a null check, so before a connection they
        /// fail inside their try and return an error result.
        /// </summary>
        private TelegramBotClient Client;
        /// <summary>
        /// Folder under the user's application data that holds only the log file. The chat list is
        /// kept elsewhere, in the folder built by GetDataFileName.
        /// </summary>
        private string RootPath;
        /// <summary>
        /// Stays "Unknown" until GetMe in CreateConnection has filled BotUser.
        /// </summary>
        public string Username { get { return BotUser?.Username ?? "Unknown"; } }
        public Telegram.Bot.Types.User BotUser { get; private set; }
        public Telegram.Bot.Types.Chat PrivateChat { get; set; }
        public Telegram.Bot.Types.Chat ChannelChat { get; set; }
        /// <summary>
        /// Seconds, applied as the client's HTTP timeout. CreateConnection replaces it only when
        /// passed a value above 1.
        /// </summary>
        private int _Timeout = 15;
        /// <summary>
        /// Before a connection exists, only the stored value changes. CreateConnection applies it
        /// to the new client. A client that has already made requests refuses the change, and the
        /// value in effect stays.
        /// </summary>
        public int Timeout { get { return _Timeout; } set { try { if (Client is not null) { Client.Timeout = TimeSpan.FromSeconds(value); } _Timeout = value; } catch { } } }
        /// <summary>
        /// Retry budget given to CheckForRetry by every network method. Each call copies it into a
        /// local counter, so one call's retries do not change the value seen by the next call, and
        /// a negative setting counts as 0.
        /// </summary>
        private int _NumberAttempts = 0;
        public int NumberAttempts { get { return _NumberAttempts; } set { _NumberAttempts = value; } }
        /// <summary>
        /// Passed to Telegram on every send call, so messages from this bot are delivered without a
        /// sound.
        /// </summary>
        public bool DisableNotification { get; set; }
        public bool DisableWebPagePreview { get; set; }
        /// <summary>
        /// When true, sent text, file captions and edited text use HTML parse mode. When false, the
        /// parse mode falls back to the enum's default value.
        /// </summary>
        public bool IsFormattingHtml { get; set; }
        /// <summary>
        /// The Bot API server; null is Telegram's own. Read by CreateConnection.
        /// </summary>
        public string? BaseUrl { get; set; }
        /// <summary>
        /// FIFO queue filled by HandleUpdateAsync on the polling side and drained one item at a
        /// time by GetReceivedMessage.
        /// </summary>
        private System.Collections.Generic.SynchronizedCollection<BotMessage> ReceivedMessages = new System.Collections.Generic.SynchronizedCollection<BotMessage>();
        /// <summary>
        /// Known chats, unique by Id, each with a username. CreateChatId and GetListChats read it,
        /// AddBotChat and SetListChats write it, and LoadListChats and SaveListChats keep it in the
        /// data file.
        /// </summary>
        private System.Collections.Generic.SynchronizedCollection<BotChat> ListChats = new System.Collections.Generic.SynchronizedCollection<BotChat>();


        /// <summary>
        /// Creates the log folder, registers the file log handler the first time any instance is
        /// built, and prepares the proxy lookup. It makes no network connection.
        /// </summary>
        public ClassBot()
        {
            RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "telegram");
            Directory.CreateDirectory(RootPath);
            // The handlers are process-wide, so the file handler is added by the first bot only.
            if (!IsFileLogAdded)
                SimpleLogger.Logger.LoggerHandlerManager.AddHandler(new SimpleLogger.Logging.Handlers.FileLoggerHandler(new SimpleLogger.Logging.Formatters.SimpleLoggerFormatter(), "telegram_bot.log", RootPath, 3, 10000000));
            // Set after the check so that every later instance skips registration, even if the
            // first registration attempt threw.
            IsFileLogAdded = true;
            // Used only by CreateConnection to look up a proxy for the Telegram host.
            cProxy = new ClassProxy();
            SimpleLogger.Logger.Log("------------------");
        }

        /// <summary>
        /// Static so the check in the constructor covers all instances in the process.
        /// </summary>
        private static bool IsFileLogAdded;
        /// <summary>
        /// Cancels the background polling started by StartReceiving. Each connection gets a new
        /// source, and CloseConnection clears it.
        /// </summary>
        private CancellationTokenSource? CTS;
        private ClassProxy cProxy;

        /// <summary>
        /// True only when a client exists and reports a positive BotId. A failed CreateConnection
        /// sets Client to null, so a bad token leaves this false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (Client == null ? false : (Client.BotId > 0));
            }
        }

        /// <summary>
        /// Returns Success only after the client is built, GetMe has answered and polling has
        /// started. Any exception along the way clears Client and returns an error result whose
        /// text is prefixed with the internal error constant.
        /// </summary>
        public TLResult CreateConnection(string botToken, int timeout)
        {
            try
            {
                // A connection made again without CloseConnection stops the earlier polling.
                CTS?.Cancel();
                // A timeout of 0 or 1 keeps the stored value. For example, CreateConnection(token,
                // 1) keeps the default of 15 seconds, and 30 replaces it.
                if (timeout > 1)
                {
                    _Timeout = timeout;
                }
                // These two ServicePointManager settings are process-wide and affect other HTTP
                // code in the same process as well.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // Stays null unless an HTTP proxy is configured, in which case the library creates
                // its own HttpClient.
                HttpClient? httpClient = null;
                var proxyconfig = cProxy.GetWebProxy("https://core.telegram.org");
                if (proxyconfig is null)
                {
                    SimpleLogger.Logger.Log("Proxy not set");
                }
                if (proxyconfig is not null)
                {
                    SimpleLogger.Logger.Log($"Proxy set: {proxyconfig}");
                    // Only a proxy config flagged as HTTP is applied. Any other kind is logged
                    // above but otherwise ignored, and the connection goes direct.
                    if (proxyconfig.IsHTTP)
                    {
                        WebProxy proxy = new WebProxy(proxyconfig.Address, proxyconfig.Port);
                        // Credentials are attached only when the config asks for authentication.
                        if (proxyconfig.Authentication)
                        {
                            proxy.Credentials = new NetworkCredential(proxyconfig.Username, proxyconfig.Password);
                        }
                        var httpclienthandler = new HttpClientHandler
                        {
                            Proxy = proxy,
                            UseProxy = true,
                        };
                        httpClient = new HttpClient(httpclienthandler);
                    }
                }

                // BaseUrl is read here, so changing it later has no effect until the next
                // CreateConnection.
                Client = new Telegram.Bot.TelegramBotClient(new TelegramBotClientOptions(botToken, BaseUrl), httpClient);
                // Must come after Client is assigned, because the data file path comes from
                // Client.BotId. A missing file just leaves the list empty.
                LoadListChats();
                Client.Timeout = TimeSpan.FromSeconds(_Timeout);
                // Blocks until Telegram answers. A wrong token or an unreachable server throws
                // here and lands in the catch, so the returned result is an error.
                BotUser = Client.GetMe().GetAwaiter().GetResult();
                // The Bot API will not serve getUpdates polling while a webhook is set, so any
                // webhook is removed before receiving starts.
                Client.DeleteWebhook().GetAwaiter().GetResult();
                CTS = new CancellationTokenSource();
                // An empty AllowedUpdates list does not restrict the types, so the server's
                // default set of update types is delivered.
                ReceiverOptions receiverOptions = new ReceiverOptions()
                {
                    AllowedUpdates = Array.Empty<Telegram.Bot.Types.Enums.UpdateType>()
                };
                // Returns at once. Polling continues in the background and calls HandleUpdateAsync
                // and HandleErrorAsync until CTS is cancelled.
                Client.StartReceiving(HandleUpdateAsync, HandleErrorAsync, receiverOptions, CTS.Token);
                return TLResult.Success();
            }
            catch (Exception ex)
            {
                this.Client = null;
                return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
            }
        }

        public void CloseConnection()
        {
            try
            {
                // Without a client there is nothing to stop, and the method returns quietly.
                if (Client is null)
                {
                    return;
                }
                if (CTS is not null)
                {
                    CTS.Cancel();
                }
                // Close may be refused (the Bot API does so within ten minutes of connecting);
                // the catch then clears Client and CTS too, so IsConnected reports false.
                Client.Close().GetAwaiter().GetResult();
                this.Client = null;
                this.CTS = null;
            }
            catch
            {
                this.Client = null;
                this.CTS = null;
            }
        }

        /// <summary>
        /// A reply or thread id of 0 (none given, or not a number) is sent as none.
        /// </summary>
        private static ReplyParameters? Reply(int replyToMessageId) => replyToMessageId > 0 ? new ReplyParameters { MessageId = replyToMessageId } : null;

        /// <summary>
        /// Negative ids are dropped the same way as 0.
        /// </summary>
        private static int? ThreadOrNone(int threadId) => threadId > 0 ? threadId : null;

        /// <summary>
        /// Built fresh on each call, so a change to DisableWebPagePreview applies to the next send
        /// or edit.
        /// </summary>
        private LinkPreviewOptions LinkPreview() => new LinkPreviewOptions { IsDisabled = this.DisableWebPagePreview };

        /// <summary>
        /// Polling callback. It handles only plain messages and button presses; every other update
        /// type is ignored.
        /// </summary>
        private async Task HandleUpdateAsync(ITelegramBotClient botClient, Update update, CancellationToken cancellationToken)
        {
            // The work is pushed to the thread pool. The callback's task still completes only
            // after the chat and message have been recorded.
            await Task.Run(() =>
            {
                if (update.Message is Telegram.Bot.Types.Message msg)
                {
                    var botmsg = new BotMessage(msg);
                    var botchat = BotChat.Create(botmsg);
                    // The chat is recorded before the message is queued, so a caller that takes
                    // the message can already address its chat by username.
                    this.AddBotChat(botchat);
                    ReceivedMessages.Add(botmsg);
                    return;
                }
                // A pressed inline button arrives as a callback query. It is queued as a
                // BotMessage just like text, so callers read both kinds through
                // GetReceivedMessage.
                if (update.CallbackQuery is Telegram.Bot.Types.CallbackQuery callbackQuery)
                {
                    var botmsg = new BotMessage(callbackQuery);
                    var botchat = BotChat.Create(botmsg);
                    this.AddBotChat(botchat);
                    ReceivedMessages.Add(botmsg);
                    return;
                }
            });
        }

        /// <summary>
        /// Logs only errors that the Bot API itself returned. Other exceptions, such as network
        /// failures during polling, are dropped without a trace.
        /// </summary>
        private async Task HandleErrorAsync(ITelegramBotClient botClient, Exception exception, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                if (exception is ApiRequestException apiRequestException)
                {
                    SimpleLogger.Logger.Log($"{apiRequestException}");
                }
            });
        }

        /// <summary>
        /// Returns the oldest queued message and removes it, or null when the queue is empty.
        /// </summary>
        public BotMessage? GetReceivedMessage()
        {
            try
            {
                // Count, the read and RemoveAt each lock on their own. If another caller takes the
                // last message between them, the catch turns the resulting exception into null.
                if (ReceivedMessages.Count == 0)
                {
                    return null;
                }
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
        /// Builds a table mapping each lowercased username to its chat id. Two usernames that
        /// differ only in case share one key, and the later chat wins.
        /// </summary>
        public Hashtable GetListChats()
        {
            Hashtable retchats = new Hashtable();
            try
            {
                // Works on a snapshot, so chats added by the polling thread during the loop do not
                // disturb it. If an entry throws, the catch returns the entries added so far.
                foreach (var chat in this.ListChats.ToArray())
                {
                    retchats[chat.Username.ToLower()] = chat.Id;
                }
            }
            catch
            {
            }
            return retchats;
        }


        /// <summary>
        /// Turns the caller's target text into a ChatId. A numeric string such as "-100123" is used
        /// as the id directly. Otherwise the name is matched case-insensitively against the known
        /// chats. Null input throws here, and the caller's catch handles it.
        /// </summary>
        private Telegram.Bot.Types.ChatId CreateChatId(string chatid2username)
        {
            long retval;
            if (long.TryParse(chatid2username, out retval))
            {
                return new Bot.Types.ChatId(retval);
            }
            // TrimStart removes every leading '@', so "@@Alice" and "Alice" both become "alice"
            // before the lookup.
            chatid2username = chatid2username.TrimStart('@').ToLower();
            foreach (var chat in this.ListChats.ToArray())
            {
                if (chat.Username.ToLower() == chatid2username)
                {
                    return new Bot.Types.ChatId(chat.Id);
                }
            }
            // An unknown name is passed on as a username chat id: "@" and the lowercased name.
            return "@" + chatid2username;
        }


        public TLResult SendText(string chatid2username, string messageid, string text)
        {
            return this.SendText(chatid2username, messageid, text, null);
        }

        /// <summary>
        /// Sends text to the resolved chat, optionally as a reply and into a forum thread. Returns
        /// Success carrying the sent message, or an error once CheckForRetry declines another
        /// attempt.
        /// </summary>
        public TLResult SendText(string chatid2username, string messageid, string text, string? threadid)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            // Every failure inside the try goes to CheckForRetry with the counter r by reference.
            // The loop runs again only when that call returns true, so the number of attempts
            // depends on r and on that check.
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);
                    // Fetches the chat before sending, so a chat the bot cannot reach fails here,
                    // before any message is sent.
                    var chat = this.Client.GetChat(chatid).GetAwaiter().GetResult();
                    // Text that is not a number, such as null or empty, parses as 0, which sends no
                    // reply id.
                    int.TryParse(messageid, out var replyToMessageId);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    // A null or non-numeric thread id becomes 0, which sends no thread id.
                    int.TryParse(threadid, out var iThreadId);
                    // Blocks on the async call, because this class exposes only synchronous
                    // methods to its callers.
                    var msg = this.Client.SendMessage(chatid, text, messageThreadId: ThreadOrNone(iThreadId), replyParameters: Reply(replyToMessageId), parseMode: parsemode ?? default, linkPreviewOptions: LinkPreview(), disableNotification: this.DisableNotification).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Edits the caption of an existing message. Unlike the send methods, the message id is
        /// required, and any non-numeric text throws in int.Parse and goes through the retry check.
        /// The new caption is sent without a parse mode.
        /// </summary>
        public TLResult EditCaption(string chatid2username, string messageid, string text)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);
                    var iMsgId = int.Parse(messageid);
                    var msg = this.Client.EditMessageCaption(chatid, iMsgId, text).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Replaces the text of an existing message, using the same HTML and link preview settings
        /// as SendText. The message id must be numeric.
        /// </summary>
        public TLResult EditText(string chatid2username, string messageid, string text)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);
                    var iMsgId = int.Parse(messageid);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    var msg = this.Client.EditMessageText(chatid, iMsgId, text, parsemode ?? default, linkPreviewOptions: LinkPreview()).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Replaces the text of an existing message and attaches a new inline keyboard built from
        /// buttonsobj. Each item's Key is the label and its Value the callback data, which comes
        /// back later as a CallbackQuery.
        /// </summary>
        public TLResult EditButton(string chatid2username, string messageid, string text, dynamic buttonsobj, int buttoncols)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);
                    var iMsgId = int.Parse(messageid);
                    List<List<InlineKeyboardButton>> keyboard = new List<List<InlineKeyboardButton>>();
                    int rowindex = 0;
                    // Fills rows left to right, starting a new row once the current one holds
                    // buttoncols buttons. With buttoncols 2 and five buttons the rows are 2, 2 and
                    // 1. With buttoncols 0 or less, every button goes in one row.
                    foreach (var button in buttonsobj)
                    {
                        InlineKeyboardButton btn = new InlineKeyboardButton(button.Key) { CallbackData = button.Value };
                        // The rowindex < Count test skips the full-row check on the first button,
                        // when no row exists yet.
                        if (buttoncols > 0 && rowindex < keyboard.Count && (keyboard[rowindex].Count >= buttoncols))
                        {
                            rowindex += 1;
                        }
                        // Makes sure the row at rowindex exists before the button is added. An
                        // empty buttonsobj therefore gives a keyboard with no rows.
                        while (rowindex >= keyboard.Count)
                        {
                            keyboard.Add(new List<InlineKeyboardButton>());
                        }
                        keyboard[rowindex].Add(btn);
                    }
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    var keyboardmarkup = new InlineKeyboardMarkup(keyboard);
                    var msg = this.Client.EditMessageText(chatid, iMsgId, text, parsemode ?? default, linkPreviewOptions: LinkPreview(), replyMarkup: keyboardmarkup).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }
        /// <summary>
        /// Puts every button in a single row, because 0 columns means no row limit.
        /// </summary>
        public TLResult SendButton(string chatid2username, string messageid, string text, dynamic buttonsobj)
        {
            return this.SendButton(chatid2username, messageid, text, buttonsobj, 0);
        }

        public TLResult SendButton(string chatid2username, string messageid, string text, dynamic buttonsobj, int buttoncols)
        {
            return this.SendButton(chatid2username, messageid, text, buttonsobj, buttoncols, null);
        }

        /// <summary>
        /// Sends text with an inline keyboard, laid out the same way as in EditButton, optionally
        /// as a reply and into a thread. A non-numeric messageid sends no reply.
        /// </summary>
        public TLResult SendButton(string chatid2username, string messageid, string text, dynamic buttonsobj, int buttoncols, string? threadid)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    List<List<InlineKeyboardButton>> keyboard = new List<List<InlineKeyboardButton>>();
                    int rowindex = 0;
                    foreach (var button in buttonsobj)
                    {
                        InlineKeyboardButton btn = new InlineKeyboardButton(button.Key) { CallbackData = button.Value };
                        if (buttoncols > 0 && rowindex < keyboard.Count && (keyboard[rowindex].Count >= buttoncols))
                        {
                            rowindex += 1;
                        }
                        while (rowindex >= keyboard.Count)
                        {
                            keyboard.Add(new List<InlineKeyboardButton>());
                        }
                        keyboard[rowindex].Add(btn);
                    }
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    var keyboardmarkup = new InlineKeyboardMarkup(keyboard);
                    var msg = this.Client.SendMessage(chatid, text, messageThreadId: ThreadOrNone(iThreadId), parseMode: parsemode ?? default, linkPreviewOptions: LinkPreview(), replyParameters: Reply(replyToMessageId), disableNotification: this.DisableNotification, replyMarkup: keyboardmarkup).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Sends a contact to the default thread.
        /// </summary>
        public TLResult SendContact(string chatid2username, string messageid, string phoneNumber, string firstName, string lastName)
        {
            return this.SendContact(chatid2username, messageid, phoneNumber, firstName, lastName, null);
        }
        /// <summary>
        /// Sends a phone contact card. A missing or non-numeric messageid or threadid means no
        /// reply and no thread.
        /// </summary>
        public TLResult SendContact(string chatid2username, string messageid, string phoneNumber, string firstName, string lastName, string? threadid)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    // An empty last name is sent as none. A null lastName throws here and goes
                    // through the retry check.
                    if (lastName.Length == 0)
                    {
                        lastName = null;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    var msg = this.Client.SendContact(chatid, phoneNumber, firstName, lastName, vcard: null, messageThreadId: ThreadOrNone(iThreadId), disableNotification: this.DisableNotification, replyParameters: Reply(replyToMessageId)).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Sends the file without a caption, into the default thread.
        /// </summary>
        public TLResult SendFile(string chatid2username, string messageid, string filename)
        {
            return this.SendFile(chatid2username, messageid, filename, null);
        }

        public TLResult SendFile(string chatid2username, string messageid, string filename, string? caption)
        {
            return this.SendFile(chatid2username, messageid, filename, caption, null);
        }

        /// <summary>
        /// Uploads a local file as a document, named after the file part of its path, with an
        /// optional caption. A missing file throws in OpenRead and goes through the retry check.
        /// </summary>
        public TLResult SendFile(string chatid2username, string messageid, string filename,string? caption, string? threadid)
        {

            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    // The file is opened inside the loop, so every retry uploads it again from the
                    // start. The using statement closes it when the attempt ends, whether it
                    // succeeded or failed.
                    using var stream = System.IO.File.OpenRead(filename);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    // Only the file name, without its folders, is sent as the upload name.
                    var metafile = new Telegram.Bot.Types.InputFileStream(stream, System.IO.Path.GetFileName(filename));
                    var msg = this.Client.SendDocument(chatid, metafile, messageThreadId: ThreadOrNone(iThreadId), caption: caption, parseMode: parsemode ?? default, replyParameters: Reply(replyToMessageId), disableNotification: this.DisableNotification).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }
        /// <summary>
        /// Sends the photo without a caption, into the default thread.
        /// </summary>
        public TLResult SendPhoto(string chatid2username, string messageid, string filename)
        {
            return this.SendPhoto(chatid2username, messageid, filename, null);
        }

        public TLResult SendPhoto(string chatid2username, string messageid, string filename, string? caption)
        {
            return this.SendPhoto(chatid2username, messageid, filename, caption, null);
        }

        /// <summary>
        /// Same flow as SendFile, but the file goes out as a photo, so Telegram shows it as an
        /// image.
        /// </summary>
        public TLResult SendPhoto(string chatid2username, string messageid, string filename, string? caption,string? threadid)
        {

            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    using var stream = System.IO.File.OpenRead(filename);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    var metafile = new Telegram.Bot.Types.InputFileStream(stream, System.IO.Path.GetFileName(filename));
                    var msg = this.Client.SendPhoto(chatid, metafile, messageThreadId: ThreadOrNone(iThreadId), caption: caption, parseMode: parsemode ?? default, replyParameters: Reply(replyToMessageId), disableNotification: this.DisableNotification).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Sends the voice message without a caption, into the default thread.
        /// </summary>
        public TLResult SendVoice(string chatid2username, string messageid, string filename)
        {
            return this.SendVoice(chatid2username, messageid, filename,null);
        }

        public TLResult SendVoice(string chatid2username, string messageid, string filename, string? caption)
        {
            return this.SendVoice(chatid2username, messageid, filename, caption, null);
        }

        /// <summary>
        /// Same flow as SendFile, but the file goes out as a voice message. InputFile.FromStream
        /// builds the same kind of stream input that the other upload methods construct directly.
        /// </summary>
        public TLResult SendVoice(string chatid2username, string messageid, string filename, string? caption, string? threadid)
        {


            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    using var stream = System.IO.File.OpenRead(filename);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    var metafile = Telegram.Bot.Types.InputFile.FromStream(stream, System.IO.Path.GetFileName(filename));
                    var msg = this.Client.SendVoice(chatid, metafile, messageThreadId: ThreadOrNone(iThreadId), caption: caption, parseMode: parsemode ?? default, replyParameters: Reply(replyToMessageId), disableNotification: this.DisableNotification).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }
        /// <summary>
        /// Sends the video without a caption, into the default thread.
        /// </summary>
        public TLResult SendVideo(string chatid2username, string messageid, string filename)
        {
            return this.SendVideo(chatid2username, messageid, filename, null);
        }

        public TLResult SendVideo(string chatid2username, string messageid, string filename, string? caption)
        {
            return this.SendVideo(chatid2username, messageid, filename, caption, null);
        }
        /// <summary>
        /// Same flow as SendFile, but the file goes out as a video.
        /// </summary>
        public TLResult SendVideo(string chatid2username, string messageid, string filename, string? caption, string? threadid)
        {


            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);
                    
                    int replyToMessageId = 0;
                    int.TryParse(messageid, out replyToMessageId);
                    using var stream = System.IO.File.OpenRead(filename);
                    ParseMode? parsemode = null;
                    if (this.IsFormattingHtml)
                    {
                        parsemode = ParseMode.Html;
                    }
                    int.TryParse(threadid, out var iThreadId);
                    var metafile = new Telegram.Bot.Types.InputFileStream(stream, System.IO.Path.GetFileName(filename));

                    var msg = this.Client.SendVideo(chatid, metafile, messageThreadId: ThreadOrNone(iThreadId), caption: caption, parseMode: parsemode ?? default, replyParameters: Reply(replyToMessageId), disableNotification: this.DisableNotification).GetAwaiter().GetResult();
                    return TLResult.Success(new BotMessage(msg));
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Saves the file attached to a received message to filename, replacing any existing file.
        /// It uses the message's FileId and returns Success without data.
        /// </summary>
        public TLResult DownloadFile(BotMessage message,string filename)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    try
                    {
                        // Creates the target folder first. A path with no folder part makes this
                        // throw, which is ignored, and the write below decides the outcome.
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    }
                    catch
                    {
                    }
                    // OpenWrite does not truncate an existing file, so without this delete a
                    // shorter download would leave old bytes at the end. Deleting a file that does
                    // not exist does not throw.
                    System.IO.File.Delete(filename);
                    var fileid = message.FileId;
                    using (var stream = System.IO.File.OpenWrite(filename))
                    {
                        // Asks Telegram for the file's server path and streams the content into
                        // the open file in one call.
                        Client.GetInfoAndDownloadFile(fileid, stream).GetAwaiter().GetResult();
                    }
                    return TLResult.Success();
                }
                catch (Exception ex)
                {
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }

        /// <summary>
        /// Resolves the chat and parses the message id, then returns the error result "Message
        /// thread not found".
        /// </summary>
        public TLResult GetMessageThread(string chatid2username,string messageid)
        {
            var r = this.NumberAttempts;
            if (r < 0)
            {
                r = 0;
            }
            while (true)
            {
                try
                {
                    var chatid = this.CreateChatId(chatid2username);

                    long.TryParse(messageid, out var replyToMessageId);

                    return TLResult.Error("Message thread not found");
                }
                catch (Exception ex)
                {
                    // Unlike the other methods, this one logs the exception before the retry
                    // check.
                    SimpleLogger.Logger.Log(ex);
                    if (ex.CheckForRetry(ref r))
                    {
                        continue;
                    }
                    return TLResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.GetMessage());
                }
            }
        }


        private void AddBotChat(BotChat thischat)
        {
            // Chats are deduplicated by Id. The first username seen for an id is kept, and the
            // file is rewritten only when a new chat is added. The check and the add are one step
            // for other threads.
            lock (this.ListChats.SyncRoot)
            {
                foreach (var chat in this.ListChats)
                {
                    if (chat.Id == thischat.Id)
                    {
                        return;
                    }
                }
                this.ListChats.Add(thischat);
            }
            // Saving happens after the lock is released. SaveListChats works on a ToArray
            // snapshot, so a concurrent add only changes which chats that save includes.
            this.SaveListChats();
        }
        /// <summary>
        /// Replaces the whole chat list with username-to-id pairs and saves it. Without a
        /// connection, the save fails inside SaveListChats because the file path needs Client, so
        /// the change stays in memory only.
        /// </summary>
        public void SetListChats(Dictionary<string, long> newlist)
        {
            try
            {
                // Clear and the adds are separate steps, so a lookup running at the same time can
                // briefly see an empty or partial list.
                this.ListChats.Clear();
                foreach (var chat in newlist)
                {
                    this.ListChats.Add(new BotChat()
                    {
                        Id = chat.Value,
                        Username = chat.Key,
                    });
                }
                this.SaveListChats();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the list from this bot's data file. A missing or unreadable file leaves the list
        /// empty, and lines that BotChat.Import rejects with null are skipped.
        /// </summary>
        private void LoadListChats()
        {
            try
            {
                this.ListChats.Clear();
                var lines = System.IO.File.ReadAllLines(this.GetDataFileName("listchats.dat"), Encoding.UTF8);
                foreach (var line in lines)
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    var chat = BotChat.Import(line);
                    if (chat is null)
                    {
                        continue;
                    }
                    this.ListChats.Add(chat);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a path in the temp folder under a directory named after the bot id, creating
        /// that directory. Bots with different tokens therefore keep separate chat lists. Throws
        /// when Client is null.
        /// </summary>
        private string GetDataFileName(string name)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProcessAgentData", "TelegramBot", $"{this.Client.BotId}");
            System.IO.Directory.CreateDirectory(path);
            var f = Path.Combine(path, name);
            return f;

        }

        /// <summary>
        /// Rewrites the whole file with one exported line per chat, in UTF-8. Any failure, such as
        /// a missing connection or a locked file, is ignored and leaves the previous file as it
        /// was.
        /// </summary>
        private void SaveListChats()
        {
            try
            {
                var filename = this.GetDataFileName("listchats.dat");
                var sb = new System.Text.StringBuilder();
                foreach (var chat in this.ListChats.ToArray())
                {
                    sb.AppendLine(chat.Export());
                }
                System.IO.File.WriteAllText(filename, sb.ToString(), Encoding.UTF8);

            }
            catch
            {
            }
        }


    }
}
