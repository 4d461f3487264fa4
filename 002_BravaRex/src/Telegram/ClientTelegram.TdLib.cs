using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using TdLib;
using static TdLib.TdApi;
using static TdLib.TdApi.AuthenticationCodeInfo;

namespace Telegram;

public class ClientMessage
{
    private Message RawMessage;
    private User RawFrom;
    private User RawTo;
    private Chat RawChat;
    public ClientMessage(Message raw, User from, User to, Chat chat)
    {
        RawMessage = raw;
        RawFrom = from;
        RawTo = to;
        RawChat = chat;
    }

    public override string ToString()
    {
        var x = new StringBuilder();
        x.Append($"{Id} - {Date.ToString("dd.MM.yyyy HH:mm:ss")} - ");
        var s = Title;
        if (s.Length > 0) x.Append($"{s} : ");
        s = From;
        if (s.Length > 0) x.Append($"{s} : ");
        s = To;
        if (s.Length > 0) x.Append($"{s} : ");
        if (IsFile) x.Append("File : ");
        s = Text;
        if (s.Length > 0) x.Append($"{s}");
        return x.ToString();
    }
    public long Id => RawMessage.Id;
    public long ChatId => RawChat?.Id ?? 0;
    public long ThreadId => RawMessage?.MessageThreadId ?? 0;
    public DateTime Date => RawMessage.ToDate();

    /// <summary>
    /// Sender name falls back to the chat title when there is no user or the user gives an empty
    /// title, such as a message posted by a channel.
    /// </summary>
    public string From
    {
        get
        {
            var result = "";
            if (RawFrom != null) result = RawFrom.GetTitle();
            if (result.Length == 0 && RawChat != null) result = RawChat.GetTitle();
            return result;
        }
    }
    /// <summary>
    /// Falls back to the chat id when the sender is missing or has id 0.
    /// </summary>
    public long FromId
    {
        get
        {
            var result = 0L;
            if (RawFrom != null) result = RawFrom.GetId();
            if (result == 0 && RawChat != null)
                result = RawChat.GetId();
            return result;
        }
    }
    public string To => RawTo?.GetTitle() ?? "";
    public long ToId => RawTo?.GetId() ?? 0;
    /// <summary>
    /// Reverse priority of From: the chat title first, then the user's title.
    /// </summary>
    public string Title
    {
        get
        {
            var result = "";
            if (RawChat != null) result = RawChat.GetTitle();
            if (result.Length == 0 && RawFrom != null) result = RawFrom.GetTitle();
            return result;
        }
    }
    public string Text => GetText();
    private string GetText()
    {
        // Any exception while reading the content gives an empty string rather than failing
        // ToString.
        try
        {
            // Captioned media give their caption; other content types, voice included, give an
            // empty string.
            if (IsText) return (RawMessage.Content as MessageContent.MessageText)?.Text?.Text ?? "";
            if (IsDocument) return (RawMessage.Content as MessageContent.MessageDocument)?.Caption?.Text ?? "";
            if (IsPhoto) return (RawMessage.Content as MessageContent.MessagePhoto)?.Caption?.Text ?? "";
            if (IsVideo) return (RawMessage.Content as MessageContent.MessageVideo)?.Caption?.Text ?? "";
            if (IsAnimation) return (RawMessage.Content as MessageContent.MessageAnimation)?.Caption?.Text ?? "";
            return "";
        }
        catch
        {
        }
        return "";
    }
    public string Type => IsFile ? "File" : "Text";

    public bool IsVoice =>
        (!(RawMessage.Content is TdApi.MessageContent.MessageAudio)) ? false : true;
    public bool IsText =>
        (!(RawMessage.Content is TdApi.MessageContent.MessageText)) ? false : true;
    public bool IsDocument =>
        (!(RawMessage.Content is TdApi.MessageContent.MessageDocument)) ? false : true;
    public bool IsPhoto =>
        (!(RawMessage.Content is TdApi.MessageContent.MessagePhoto)) ? false : true;
    public bool IsVideo =>
        (!(RawMessage.Content is TdApi.MessageContent.MessageVideo)) ? false : true;
    public bool IsAnimation => 
        (!(RawMessage.Content is TdApi.MessageContent.MessageAnimation)) ? false : true;
    /// <summary>
    /// Voice here means audio content; it counts as a file even though GetText returns no caption
    /// for it.
    /// </summary>
    public bool IsFile => IsDocument || IsVoice || IsPhoto || IsVideo || IsAnimation;
    internal Document GetDocument()
    {
        if (RawMessage.Content is TdApi.MessageContent.MessageDocument r) if (r.Document is not null) return r.Document;
        return null;
    }
    internal Photo GetPhoto()
    {
        if (RawMessage.Content is TdApi.MessageContent.MessagePhoto r) if (r.Photo is not null) return r.Photo;
        return null;
    }
    internal Video GetVideo()
    {
        if (RawMessage.Content is TdApi.MessageContent.MessageVideo r) if (r.Video is not null) return r.Video;
        return null;
    }
    internal Animation GetAnimation()
    {
        if (RawMessage.Content is TdApi.MessageContent.MessageAnimation r) if (r.Animation is not null) return r.Animation;
        return null;
    }
}
public class CacheItem
{
    private readonly ClassClient _client;
    private User _user;
    public User User => _user;
    private Chat _chat;
    public Chat Chat => GetChat();
    /// <summary>
    /// The private chat is created lazily on first access and cached. A failed or non-chat response
    /// returns null without caching, so the next access asks again.
    /// </summary>
    private Chat GetChat()
    {
        if (_chat != null) return _chat;
        if (_user == null) return null;
        var chat = _client.SendWaiter<TdApi.Chat>(new CreatePrivateChat()
        {
            UserId = _user.Id,
            Force = true
        });
        if (chat == null) return null;
        if (chat is TdApi.Chat r)
        {
            _chat = r;
            return _chat;
        }
        return null;
    }
    public string Value = "";
    /// <summary>
    /// Only a User or a Chat is kept from obj; any other object type leaves both fields null and
    /// Chat then returns null.
    /// </summary>
    public CacheItem(ClassClient client, string value, TdApi.Object obj)
    {
        _client = client;
        Value = value;
        if (obj is User u) _user = u;
        if (obj is Chat c) _chat = c;
    }
    public CacheItem(ClassClient client, string value, User obj)
    {
        _client = client;
        Value = value;
        _user = obj;
    }
    public CacheItem(ClassClient client, string value, Chat obj)
    {
        _client = client;
        Value = value;
        _chat = obj;
    }
}
public static partial class Extensions
{
    public static string GetTitle(this User user)
    {
        if (user == null) return "";
        var result = (user.FirstName + " " + user.LastName).Trim();
        if (result.Length > 0) return result;
        result = (user.GetUsername() ?? "").Trim();
        if (result.Length > 0) return "@" + result;
        result = (user.PhoneNumber ?? "").Trim();
        if (result.Length > 0) return result;
        return $"{user.Id}".Trim();
    }
    public static string GetUsername(this User user)
    {
        if (user == null) return "";
        if (user.Usernames == null) return "";
        // Active usernames take priority over disabled ones, and both over the editable one.
        if (user.Usernames.ActiveUsernames?.Length > 0) return user.Usernames.ActiveUsernames.First();
        if (user.Usernames.DisabledUsernames?.Length > 0) return user.Usernames.DisabledUsernames.First();
        return user.Usernames.EditableUsername ?? "";
    }
    public static string GetTitle(this Chat chat)
    {
        if (chat == null) return "";
        var result = (chat.Title ?? "").Trim();
        if (result.Length > 0) return result;
        return $"{chat.Id}".Trim();
    }
    public static long GetId(this Chat raw)
    {
        if (raw == null) return 0;
        if (raw is Chat c) return c.Id;
        return 0;
    }
    public static long GetId(this User user)
    {
        if (user == null) return 0;
        return user.Id;
    }
    /// <summary>
    /// Message.Date is Unix time in seconds. The origin has unspecified kind, which ToLocalTime
    /// treats as local, so no UTC conversion takes place; 0 stays 01.01.1970 00:00:00.
    /// </summary>
    public static DateTime ToDate(this Message me)
    {
        var _origin = new DateTime(1970, 1, 1, 0, 0, 0);
        var value = _origin.AddSeconds((double)me.Date);
        return value.ToLocalTime();
    }
}
public partial class TLResult
{
    public static TLResult Success(ClientMessage message)
    {
        return new TLResult()
        {
            clientMessage = message
        };
    }
}
