using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MaxBotApi.Models
{
    /// <summary>
    /// An attachment of a message; AttachmentConverter picks the concrete class from "type".
    /// </summary>
    [JsonConverter(typeof(AttachmentConverter))]
    public abstract class Attachment
    {
        [JsonProperty("type")]
        public abstract string Type { get; }
    }

    public class ImageAttachment : Attachment
    {
        public override string Type => "image";

        [JsonProperty("payload")]
        public PhotoAttachmentPayload Payload { get; set; } = null!;
    }

    /// <summary>
    /// A button of an inline keyboard; ButtonConverter picks the concrete class from "type".
    /// </summary>
    [JsonConverter(typeof(ButtonConverter))]
    public abstract class InlineButton
    {
        [JsonProperty("type")]
        public abstract string Type { get; }

        [JsonProperty("text")]
        public string Text { get; set; } = null!;
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum TextFormat
    {
        [EnumMember(Value = "markdown")] Markdown,
        [EnumMember(Value = "html")] Html
    }

    /// <summary>The kinds of upload; sent as the lower-case "type" of /uploads.</summary>
    public enum UploadFileType
    {
        Image,
        Video,
        Audio,
        File
    }

    public class User
    {
        [JsonProperty("user_id")]
        public long Id { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; } = "";

        [JsonProperty("last_name")]
        public string? LastName { get; set; }

        [JsonProperty("username")]
        public string? Username { get; set; }

        [JsonProperty("is_bot")]
        public bool IsBot { get; set; }

        [JsonProperty("last_activity_time")]
        public long LastActivityTime { get; set; }
    }

    public class ChatMember : User
    {
        [JsonProperty("is_owner")]
        public bool IsOwner { get; set; }

        [JsonProperty("is_admin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("join_time")]
        public long JoinTime { get; set; }

        [JsonProperty("permissions")]
        public List<string>? Permissions { get; set; }
    }

    public class Chat
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("status")]
        public string Status { get; set; } = "";

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("last_event_time")]
        public long LastEventTime { get; set; }

        [JsonProperty("participants_count")]
        public int ParticipantsCount { get; set; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; set; }

        [JsonProperty("pinned_message")]
        public Message? PinnedMessage { get; set; }
    }

    public class Recipient
    {
        [JsonProperty("chat_id")]
        public long? ChatId { get; set; }

        [JsonProperty("chat_type")]
        public string ChatType { get; set; } = "";

        [JsonProperty("user_id")]
        public long? UserId { get; set; }
    }

    public class MessageBody
    {
        [JsonProperty("mid")]
        public string Mid { get; set; } = "";

        [JsonProperty("seq")]
        public long Seq { get; set; }

        [JsonProperty("text")]
        public string? Text { get; set; }

        [JsonProperty("attachments")]
        public List<Attachment>? Attachments { get; set; }
    }

    public class LinkedMessage
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("sender")]
        public User? Sender { get; set; }

        [JsonProperty("chat_id")]
        public long? ChatId { get; set; }

        [JsonProperty("message")]
        public MessageBody Message { get; set; } = null!;
    }

    public class MessageStat
    {
        [JsonProperty("views")]
        public int Views { get; set; }
    }

    public class Message
    {
        [JsonProperty("sender")]
        public User Sender { get; set; } = null!;

        [JsonProperty("recipient")]
        public Recipient Recipient { get; set; } = null!;

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("link")]
        public LinkedMessage? Link { get; set; }

        [JsonProperty("body")]
        public MessageBody Body { get; set; } = null!;

        [JsonProperty("stat")]
        public MessageStat? Stat { get; set; }

        [JsonProperty("url")]
        public string? Url { get; set; }
    }

    public class NewMessageLink
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "reply";

        [JsonProperty("mid")]
        public string Mid { get; set; } = "";
    }

    /// <summary>
    /// A message to send or an edit; fields left null are not sent.
    /// </summary>
    public class NewMessageBody
    {
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string? Text { get; set; }

        [JsonProperty("attachments", NullValueHandling = NullValueHandling.Ignore)]
        public List<Attachment>? Attachments { get; set; }

        [JsonProperty("link", NullValueHandling = NullValueHandling.Ignore)]
        public NewMessageLink? Link { get; set; }

        [JsonProperty("notify", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Notify { get; set; }

        [JsonProperty("format", NullValueHandling = NullValueHandling.Ignore)]
        public TextFormat? Format { get; set; }
    }
}
