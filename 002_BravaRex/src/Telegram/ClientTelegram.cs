/*
 * Loads proxy settings from an INI file in the user's application-data folder and turns them into
 * a ProxyItem that describes the HTTP, SOCKS or MTProto proxy to use for a given address. The
 * constructor reads the settings at once through the private IniFile parser. It prefers a Telegram
 * section whose Default key is present and false, and otherwise falls back to the Main section.
 * The rest of the file holds small helpers: a pump for the Avalonia dispatcher, extensions for
 * exceptions and phone numbers, a retry check, a lookup of the sending user for bot updates, and
 * TLResult, which carries either a value or an error.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace Telegram;

public class ClassProxy
{
    private static string ToBase64(string value)
    {
        // Encodes the text as UTF-8 bytes and then as Base64, the reverse of FromBase64.
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
    }
    /// <summary>
    /// A value that is not valid Base64 (for example "a b") is returned unchanged instead of
    /// throwing, so plain-text values still load.
    /// </summary>
    private static string FromBase64(string value)
    {
        try
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
        catch { }
        return value;
    }
    /// <summary>
    /// GetWebProxy checks SystemProxy first and then ManualProxy. NoProxy is only loaded and never
    /// read there, so with neither of the other two set the result is null.
    /// </summary>
    public bool NoProxy { get; set; }
    public bool SystemProxy { get; set; }
    public bool ManualProxy { get; set; }
    public string Address { get; set; } = "";
    public int Port { get; set; }
    /// <summary>
    /// In GetWebProxy, 0 selects HTTP, 1 selects SOCKS and 2 selects MTProto.
    /// </summary>
    public int Type { get; set; }
    public bool Authentication { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public ClassProxy()
    {
        Initialize();
    }
    /// <summary>
    /// Any exception is swallowed and loading stops where it happened. A missing file throws
    /// nothing: IniFile just holds no entries, so every property keeps its default (false, empty
    /// string, zero).
    /// </summary>
    private void Initialize()
    {
        try
        {
            var sPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            sPath = Path.Combine(sPath, "sherpa-rpa-data");
            sPath = Path.Combine(sPath, "Setting");
            sPath = Path.Combine(sPath, "proxy.ini");
            var ini = new IniFile(sPath);
            // The Telegram section is used only when its Default key exists and parses as false.
            // For example, Default=0 reads the Telegram values, while Default=1 or a missing key
            // falls through to Main.
            if (ini.TryGetValue("Telegram", "Default", out string s))
                if (!ini.GetBoolean("Telegram", "Default", false))
                {
                    NoProxy = ini.GetBoolean("Telegram", "NoProxy", false);
                    SystemProxy = ini.GetBoolean("Telegram", "SystemProxy", false);
                    ManualProxy = ini.GetBoolean("Telegram", "ManualProxy", false);
                    Address = ini.GetValue("Telegram", "Address", "");
                    Port = ini.GetInteger("Telegram", "Port", 0);
                    Type = ini.GetInteger("Telegram", "Type", 0);
                    Authentication = ini.GetBoolean("Telegram", "Authentication", false);
                    Username = FromBase64(ini.GetValue("Telegram", "Username", ""));
                    Password = FromBase64(ini.GetValue("Telegram", "Password", ""));
                    // Returning here skips the Main fallback below.
                    return;
                }
            NoProxy = ini.GetBoolean("Main", "NoProxy", false);
            SystemProxy = ini.GetBoolean("Main", "SystemProxy", false);
            ManualProxy = ini.GetBoolean("Main", "ManualProxy", false);
            Address = ini.GetValue("Main", "Address", "");
            Port = ini.GetInteger("Main", "Port", 0);
            Type = ini.GetInteger("Main", "Type", 0);
            Authentication = ini.GetBoolean("Main", "Authentication", false);
            Username = FromBase64(ini.GetValue("Main", "Username", ""));
            Password = FromBase64(ini.GetValue("Main", "Password", ""));
        }
        catch
        {
        }
    }
    /// <summary>
    /// Returns null when no proxy applies, or when anything throws, for example when the address is
    /// not an absolute URI.
    /// </summary>
    public ProxyItem? GetWebProxy(string address)
    {
        ProxyItem? result = null;
        try
        {
            var uri = new System.Uri(address);
            if (SystemProxy)
            {
                var x = System.Net.WebRequest.DefaultWebProxy.GetProxy(uri);
                if (address.ToString().TrimEnd('/') != x.ToString().TrimEnd('/'))
                {
                    result = new ProxyItem()
                    {
                        IsHTTP = true,
                        Address = x.Host,
                        Port = x.Port,
                    };
                    // User info of the form "user:pass" in the proxy URI turns on authentication.
                    // With no colon, Split yields a single element and Authentication stays false.
                    var credentials = x.UserInfo.Split(':');
                    if (credentials.Length >= 2)
                    {
                        result.Authentication = true;
                        result.Username = credentials[0];
                        result.Password = credentials[1];
                    }
                }
            }
            else if (ManualProxy)
            {
                if (Type == 0) result = new ProxyItem() { IsHTTP = true };
                else if (Type == 1) result = new ProxyItem() { IsSOCKS = true };
                else if (Type == 2) result = new ProxyItem() { IsMTPROTO = true };
                result.Address = Address;
                result.Port = Port;
                result.Authentication = Authentication;
                result.Username = Username;
                result.Password = Password;
            }
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Parses the whole file once into a dictionary keyed by the lowercased "[section]key", so
    /// lookups ignore case. Repeated keys are kept under numbered suffixes that GetAllValues reads
    /// back.
    /// </summary>
    private class IniFile
    {
        private string theFile;
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();

        public IniFile(string file, string commentDelimiter = ";")
        {
            CommentDelimiter = commentDelimiter;
            // Assigning the path is what triggers parsing; the constructor that takes no path
            // leaves the dictionary empty.
            TheFile = file;
        }
        public IniFile()
        {
            CommentDelimiter = ";";
        }

        public string CommentDelimiter { get; set; }
        public string TheFile
        {
            get => theFile;
            set
            {
                // The state is cleared before the existence check, so a path to a missing file
                // leaves TheFile null and no entries.
                theFile = null;
                dictionary.Clear();
                if (File.Exists(value))
                {
                    theFile = value;
                    using (StreamReader streamReader = new StreamReader(theFile))
                    {
                        string text;
                        // Keys that appear before any header are stored under an empty section, as
                        // "[]key".
                        string section = "";
                        while ((text = streamReader.ReadLine()) is not null)
                        {
                            text = text.Trim();
                            if (text.Length != 0)
                            {
                                if (!string.IsNullOrEmpty(CommentDelimiter) && text.StartsWith(CommentDelimiter))
                                    continue;
                                // For a header such as "[Main] ; note", the section becomes "Main"
                                // and anything after ']' is ignored.
                                if (text.StartsWith("[") && text.Contains("]"))
                                {
                                    int endIdx = text.IndexOf(']');
                                    section = text.Substring(1, endIdx - 1).Trim();
                                    continue;
                                }
                                if (!text.Contains("="))
                                    continue;
                                // The line is split at the first '=' only. So "Password=dXNlcg=="
                                // keeps its Base64 padding and the value is "dXNlcg==".
                                int idx = text.IndexOf('=');
                                string key = text.Substring(0, idx).Trim();
                                string itemValue = text.Substring(idx + 1).Trim();
                                // For example, "Port" under [Telegram] becomes the key
                                // "[telegram]port".
                                string index = string.Format("[{0}]{1}", section, key).ToLower();
                                // Only a value both starting and ending with a double quote is
                                // unquoted, and only one pair is removed. A lone '"' is kept as
                                // it is.
                                if (itemValue.Length >= 2 && itemValue.StartsWith("\"") && itemValue.EndsWith("\""))
                                {
                                    itemValue = itemValue.Substring(1, itemValue.Length - 2);
                                }
                                // The first occurrence keeps the plain key. Because i is
                                // incremented before use, later ones become "[main]port~2", then
                                // "~3", and so on.
                                if (dictionary.ContainsKey(index))
                                {
                                    int i = 1;
                                    string newIndex;
                                    do
                                    {
                                        i = i + 1;
                                        newIndex = string.Format("{0}~{1}", index, i);
                                    } while (dictionary.ContainsKey(newIndex));
                                    dictionary.Add(newIndex, itemValue);
                                    continue;
                                }
                                dictionary.Add(index, itemValue);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The section may be passed with or without brackets. "Main" and "[Main]" both build
        /// "[main]" plus the lowercased key.
        /// </summary>
        public bool TryGetValue(string section, string key, out string value)
        {
            string sKey;
            if (section.StartsWith("["))
            {
                sKey = $"{section}{key}";
            }
            else
            {
                sKey = $"[{section}]{key}";
            }
            return dictionary.TryGetValue(sKey.ToLower(), out value);
        }
        public string GetValue(string section, string key, string defaultValue = "")
        {
            if (!TryGetValue(section, key, out string result)) return defaultValue;
            return result;
        }
        public string this[string section, string key]
        {
            get
            {
                return GetValue(section, key, "");
            }
        }
        /// <summary>
        /// "8080" parses directly. "8080.7" fails as an int, parses as a double and is truncated to
        /// 8080. The result is then clamped to [minValue, maxValue], and an unparsable value gives
        /// defaultValue.
        /// </summary>
        public int GetInteger(string section, string key, int defaultValue = 0, int minValue = int.MinValue, int maxValue = int.MaxValue)
        {
            if (!TryGetValue(section, key, out string value)) return defaultValue;
            if (!int.TryParse(value, out int res))
            {
                if (!double.TryParse(value, out double x)) return defaultValue;
                res = (int)x;
            }
            if (res < minValue) res = minValue;
            if (res > maxValue) res = maxValue;
            return res;
        }
        /// <summary>
        /// Parsing uses the current culture's number format, and the result is clamped like
        /// GetInteger's.
        /// </summary>
        public double GetDouble(string section, string key, double defaultValue = 0, double minValue = double.MinValue, double maxValue = double.MaxValue)
        {
            if (!TryGetValue(section, key, out string value)) return defaultValue;
            if (!double.TryParse(value, out double result)) return defaultValue;
            if (result < minValue) result = minValue;
            if (result > maxValue) result = maxValue;
            return result;
        }
        /// <summary>
        /// A present value is false only when it is exactly "0" or starts with 'f' in either case.
        /// "false" and "0" give false, while "1", "yes" and even an empty value give true.
        /// </summary>
        public bool GetBoolean(string section, string key, bool defaultValue = false)
        {
            if (!TryGetValue(section, key, out string value)) return defaultValue;
            return !((value == "0") || (value.StartsWith("f", true, null)));
        }
        /// <summary>
        /// Returns the base entry followed by "~2", "~3" and so on, stopping at the first missing
        /// suffix. Returns null when the base key itself is absent.
        /// </summary>
        public string[]? GetAllValues(string section, string key)
        {
            string baseIndex;
            if (section.StartsWith("["))
            {
                baseIndex = $"{section}{key}".ToLower();
            }
            else
            {
                baseIndex = string.Format("[{0}]{1}", section, key).ToLower();
            }
            if (!dictionary.TryGetValue(baseIndex, out string value)) return null;
            var l = new List<string>();
            l.Add(value);
            int i = 1;
            while (true)
            {
                i = i + 1;
                var newIndex = string.Format("{0}~{1}", baseIndex, i);
                if (!dictionary.TryGetValue(newIndex, out value)) break;
                l.Add(value);
            }
            return l.ToArray();
        }

    }
    /// <summary>
    /// ToString checks IsHTTP first and then IsSOCKS. Any other item, including one with only
    /// IsMTPROTO set, gets the "Unknown" label.
    /// </summary>
    public class ProxyItem
    {
        public bool IsHTTP { get; set; }
        public bool IsSOCKS { get; set; }
        public bool IsMTPROTO { get; set; }
        public string Address { get; set; } = "";
        public int Port { get; set; } = 0;
        public bool Authentication { get; set; } = false;
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public override string ToString()
        {
            if(IsHTTP) return $"HTTP: {Address} : {Port} => Auth ({Authentication}) => {Username} : {Password}";
            if(IsSOCKS) return $"SOCKS: {Address} : {Port} => Auth ({Authentication}) => {Username} : {Password}";
            return $"Unknown: {Address} : {Port} => Auth ({Authentication}) => {Username} : {Password}";
        }
    }
}

public static class DialogsExtensions
{
    /// <summary>
    /// Runs the Avalonia UI main loop until a one-shot 10 ms timer cancels the token, so queued
    /// dispatcher work gets processed during that window before the call returns.
    /// </summary>
    public static void DoEvents()
    {
        using (var cts = new CancellationTokenSource())
        {
            Avalonia.Threading.DispatcherTimer.RunOnce(() => cts.Cancel(), TimeSpan.FromMilliseconds(10));
            Avalonia.Threading.Dispatcher.UIThread.MainLoop(cts.Token);
        }
    }
}
public static partial class Extensions
{
    /// <summary>
    /// Prefers the message of the inner exception, one level deep only, and never returns null.
    /// </summary>
    public static string GetMessage(this Exception ex)
    {
        if (ex.InnerException != null) return ex.InnerException.Message ?? "";
        return ex.Message ?? "";
    }
    /// <summary>
    /// Removes every non-digit: "+1 (555) 010-99" becomes "155501099". If Replace throws (for
    /// example on null input), the catch returns "".
    /// </summary>
    public static string ToFormatPhoneNumber(this string str)
    {
        try
        {
            var rx = new Regex(@"[^\d]");
            str = rx.Replace(str, "");
            return str;
        }
        catch { }
        return "";
    }
    /// <summary>
    /// attempts is decremented before it is checked. Starting from 2, the first two calls can
    /// return true and the third returns false. A retry is granted only when the lowercased message
    /// contains one of three substrings such as "cancel" or "timeout", and the calling thread then
    /// sleeps 3 seconds before returning true.
    /// </summary>
    internal static bool CheckForRetry(this Exception ex, ref int attempts)
    {
        attempts = attempts - 1;
        if (attempts < 0) return false;
        var s = GetMessage(ex).ToLower();
        if (s.Contains("отменена") || s.Contains("cancel") || s.Contains("timeout"))
        {
            Thread.Sleep(3000);
            return true;
        }
        return false;
    }
}
public static class ExtensionsBot
{
    /// <summary>
    /// Maps each listed update type to the user behind it. Membership updates use the user of the
    /// new member entry, and any other type throws ArgumentException.
    /// </summary>
    public static Telegram.Bot.Types.User GetUser(this Telegram.Bot.Types.Update update)
    {
        switch (update.Type)
        {
            case Telegram.Bot.Types.Enums.UpdateType.Message:
                {
                    return update.Message.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.InlineQuery:
                {
                    return update.InlineQuery.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.CallbackQuery:
                {
                    return update.CallbackQuery.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.PreCheckoutQuery:
                {
                    return update.PreCheckoutQuery.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.ShippingQuery:
                {
                    return update.ShippingQuery.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.ChosenInlineResult:
                {
                    return update.ChosenInlineResult.From;
                }
            case Telegram.Bot.Types.Enums.UpdateType.PollAnswer:
                {
                    return update.PollAnswer.User;
                }
            case Telegram.Bot.Types.Enums.UpdateType.MyChatMember:
                {
                    return update.MyChatMember.NewChatMember.User;
                }
            case Telegram.Bot.Types.Enums.UpdateType.ChatMember:
                {
                    return update.ChatMember.NewChatMember.User;
                }
            case Telegram.Bot.Types.Enums.UpdateType.EditedMessage:
                {
                    return update.EditedMessage.From;
                }
            default: throw new ArgumentException("Unsupported update type {0}.", update.Type.ToString());
        }
    }
}
public partial class TLResult
{
    public bool IsError { get; set; } = false;
    private BotMessage? botMessage { get; set; }
    private object? clientMessage { get; set; }
    /// <summary>
    /// Returns botMessage ahead of clientMessage, and null when neither is set.
    /// </summary>
    public object? Message
    {
        get
        {
            if (botMessage != null) return botMessage;
            if (clientMessage != null) return clientMessage;
            return null;
        }
    }
    public static TLResult Error(string message)
    {
        return new TLResult()
        {
            IsError = true,
            ErrorMessage = message,
        };
    }
    /// <summary>
    /// Prefixes a fixed marker to the message, which keeps these errors distinguishable by their
    /// text.
    /// </summary>
    public static TLResult InternalError(string message)
    {
        return new TLResult()
        {
            IsError = true,
            ErrorMessage = $"ERRORCONST_INTERNALBLOCKERROR: " + message
        };
    }
    /// <summary>
    /// Takes only the outer exception's message, unlike GetMessage, which prefers the inner one.
    /// </summary>
    public static TLResult Error(Exception ex)
    {
        return new TLResult()
        {
            IsError = true,
            ErrorMessage = ex.Message
        };
    }
    public static TLResult Success()
    {
        return new TLResult();
    }
    public static TLResult Success(BotMessage message)
    {
        return new TLResult()
        {
            botMessage = message
        };
    }
    /// <summary>
    /// Values are stored as text in Result. Success(42) gives "42" and Success(true) gives "True".
    /// </summary>
    public static TLResult Success(string message)
    {
        return new TLResult()
        {
            Result = message
        };
    }
    public static TLResult Success(int value)
    {
        return new TLResult()
        {
            Result = value.ToString()
        };
    }
    public static TLResult Success(bool r)
    {
        return new TLResult()
        {
            Result = r.ToString()
        };
    }
    /// <summary>
    /// An error prints as "ERROR: " plus the message. Otherwise Result is returned, which stays ""
    /// for Success() and Success(BotMessage).
    /// </summary>
    public override string ToString()
    {
        if (IsError) return "ERROR: " + ErrorMessage;
        return Result;
    }

    public string ErrorMessage { get; set; } = "";
    public string Result { get; set; } = "";
    public string Result2 { get; set; } = "";
}
