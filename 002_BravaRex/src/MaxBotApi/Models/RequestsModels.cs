/*
 * Models for incoming updates, API responses and upload results. UpdateConverter, attached to
 * UpdateBase, reads "update_type", creates the matching update class (several event names share
 * one class), then fills it, so UpdateType still holds the exact event name. UpdatesResponse holds
 * a polled batch plus a marker and offers shortcut properties that read only the first update's
 * message. UploadResult gathers what the different upload kinds return and picks its token and
 * success rule by FileType.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MaxBotApi.Models
{
    /// <summary>
    /// The attribute sends reads of UpdateBase through UpdateConverter, which chooses the concrete
    /// update class.
    /// </summary>
    [JsonConverter(typeof(UpdateConverter))]
    public abstract class UpdateBase
    {
        [JsonProperty("update_type")]
        public virtual string UpdateType { get; set; } = null!;

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// Shape shared by message and callback updates; Callback is nullable, while Message is
    /// declared non-nullable but starts as null until the message key is read.
    /// </summary>
    public class Update : UpdateBase
    {
        [JsonProperty("callback")]
        public CallbackData? Callback { get; set; }

        [JsonProperty("message")] 
        public Message Message { get; set; } = null!;

        [JsonProperty("user_locale")]
        public string? UserLocale { get; set; }
    }

    public class CallbackData
    {
        [JsonProperty("payload")]
        public string? Payload { get; set; }

        [JsonProperty("callback_id")]
        public string? CallbackId { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("user")]
        public User User { get; set; } = null!;
    }

    /// <summary>
    /// Adds nothing to Update; the separate class lets code tell message events from callbacks by
    /// runtime type.
    /// </summary>
    public class MessageUpdate : Update
    {
    }

    public class MessageCallbackUpdate : Update
    {
    }

    public class MessageRemovedUpdate : UpdateBase
    {
        /// <summary>
        /// The message id is a string here, while chat and user ids are longs.
        /// </summary>
        [JsonProperty("message_id")]
        public string MessageId { get; set; } = null!;

        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("user_id")]
        public long UserId { get; set; }
    }

    public class ChatMemberUpdate : UpdateBase
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("user")]
        public User User { get; set; } = null!;

        [JsonProperty("is_channel")]
        public bool IsChannel { get; set; }

        /// <summary>
        /// Nullable so an absent inviter_id or admin_id stays null instead of reading as 0.
        /// </summary>
        [JsonProperty("inviter_id")]
        public long? InviterId { get; set; }

        [JsonProperty("admin_id")]
        public long? AdminId { get; set; }
    }

    public class DialogStateUpdate : UpdateBase
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("user")]
        public User User { get; set; } = null!;

        [JsonProperty("muted_until")]
        public long? MutedUntil { get; set; }
        
        [JsonProperty("user_locale")]
        public string? UserLocale { get; set; }
    }

    public class BotStatusUpdate : UpdateBase
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("user")]
        public User User { get; set; } = null!;

        [JsonProperty("payload")]
        public string? Payload { get; set; }

        [JsonProperty("user_locale")]
        public string? UserLocale { get; set; }
    }

    public class ChatTitleUpdate : UpdateBase
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("user")]
        public User User { get; set; } = null!;

        [JsonProperty("title")]
        public string? Title { get; set; }
    }

    public class UpdateConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            // Accepts UpdateBase and all its subclasses.
            return typeof(UpdateBase).IsAssignableFrom(objectType);
        }

        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // JSON null yields null before JObject.Load, which would throw on a non-object token.
            if (reader.TokenType == JsonToken.Null)
                return null!;

            // Buffers the object so update_type can be read before any property is assigned, then
            // replays it below.
            var jsonObject = Newtonsoft.Json.Linq.JObject.Load(reader);
            var type = jsonObject["update_type"]?.ToString();

            // Several event names share a class: {"update_type":"user_removed"} creates a
            // ChatMemberUpdate, and bot_started or bot_stopped both create a BotStatusUpdate. A
            // missing or unlisted update_type gives null.
            UpdateBase update = type switch
            {
                "message_created" or "message_edited" => new MessageUpdate(),
                "message_callback" => new MessageCallbackUpdate(),
                "message_removed" => new MessageRemovedUpdate(),
                "bot_added" or "bot_removed" or "user_added" or "user_removed" => new ChatMemberUpdate(),
                "dialog_unmuted" or "dialog_cleared" or "dialog_removed" or "dialog_muted" => new DialogStateUpdate(),
                "bot_started" or "bot_stopped" => new BotStatusUpdate(),
                "chat_title_changed" => new ChatTitleUpdate(),
                _ => null!
            };

            // An unrecognised event produces null rather than an exception.
            if (update == null)
                return null!;

            using (var newReader = jsonObject.CreateReader())
            {
                // Populate fills the already chosen instance from the buffered copy, including
                // UpdateType and Timestamp from the base class.
                serializer.Populate(newReader, update);
            }

            return update;
        }

        /// <summary>
        /// Read-only: with CanWrite false, updates are written by the default property-based path.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    public class SubscriptionsResponse
    {
        [JsonProperty("subscriptions")]
        public List<Subscription> Subscriptions { get; set; } = null!;
    }

    public class Subscription
    {
        [JsonProperty("url")]
        public string Url { get; set; } = null!;

        [JsonProperty("time")]
        public long Time { get; set; }

        [JsonProperty("update_types")]
        public List<string> UpdateTypes { get; set; } = null!;
    }

    public class ResponseBase
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }
    }

    public class FailedUserDetail
    {
        [JsonProperty("error_code")]
        public string ErrorCode { get; set; } = null!;

        [JsonProperty("user_ids")]
        public List<long> UserIds { get; set; } = null!;
    }

    /// <summary>
    /// Extends the success flag and message of ResponseBase with the users that could not be added,
    /// both as a flat id list and grouped by error_code in FailedUserDetails.
    /// </summary>
    public class AddMembersResponse : ResponseBase
    {
        [JsonProperty("failed_user_ids")]
        public List<long> FailedUserIds { get; set; } = null!;

        [JsonProperty("failed_user_details")]
        public List<FailedUserDetail> FailedUserDetails { get; set; } = null!;
    }

    public class MessagesResponse
    {
        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = null!;
    }

    public class MessageOneResponse
    {
        [JsonProperty("message")]
        public Message Messages { get; set; } = null!;
    }

    public class ChatsResponse
    {
        [JsonProperty("chats")]
        public List<Chat> Chats { get; set; } = null!;

        [JsonProperty("marker")]
        public long? Marker { get; set; }
    }

    public class ChatMembersResponse
    {
        [JsonProperty("members")]
        public List<ChatMember> Members { get; set; } = null!;

        [JsonProperty("marker")]
        public long? Marker { get; set; }
    }

    public class UpdatesResponse
    {
        [JsonProperty("updates")]
        public List<Update> Updates { get; set; } = null!;

        [JsonProperty("marker")]
        public long? Marker { get; set; }
        /// <summary>
        /// The shortcut properties below look only at Updates[0]; they expect Updates to be set and
        /// the first update to have a message with the parts they read. Text gives the body text,
        /// or an empty string for an empty batch.
        /// </summary>
        public string Text
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Body.Text;
                }
                return "";
            }
        }
        /// <summary>
        /// True when the first message has at least one attachment of any kind, not only files, so
        /// an image-only message also gives true; a null attachment list gives false.
        /// </summary>
        public bool IsFile
        {
            get
            {
                if (Updates.Count > 0)
                {
                    var attachments= Updates[0].Message.Body.Attachments;
                    return attachments !=null && attachments.Any();
                        
                }
                return false;
            }
        }
        /// <summary>
        /// Returns null, not an empty list, when the batch holds no updates.
        /// </summary>
        public List<Attachment> Attachments
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Body.Attachments;
                }
                return null;
            }
        }
        /// <summary>
        /// The chat id comes from the message's recipient and is turned into text with ToString;
        /// empty string when there are no updates.
        /// </summary>
        public string ChatId
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Recipient.ChatId.ToString();
                }
                return "";
            }
        }
        public string UserId
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Recipient.UserId.ToString();
                }
                return "";
            }
        }
        /// <summary>
        /// Prefers a non-empty sender username; otherwise joins first and last name with a space
        /// and trims. With a first name and a null last name, concatenation adds nothing for the
        /// null, and Trim drops the trailing space, leaving just the first name.
        /// </summary>
        public string From
        {
            get
            {
                if (Updates.Count==0)
                {
                    return "";
                }
                if (!string.IsNullOrEmpty(Updates[0].Message.Sender.Username))
                {
                    return Updates[0].Message.Sender.Username;
                }
                return (FromFirstName + " " + FromLastName).Trim();
            }
        }
        
        /// <summary>
        /// Sender id as text, or an empty string for an empty batch.
        /// </summary>
        public string FromId
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Sender.Id.ToString();
                }
                return "";
            }
        }
       
        public string FromLastName
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Sender.LastName;
                }
                return "";
            }
        }
        public string FromFirstName
        {
            get
            {
                if (Updates.Count > 0)
                {
                    return Updates[0].Message.Sender.FirstName;
                }
                return "";
            }
        }
        
    }

    /// <summary>
    /// Pairs the url and token keys of an upload endpoint reply.
    /// </summary>
    public class UploadEndpoint
    {
        [JsonProperty("url")]
        public string Url { get; set; } = null!;

        [JsonProperty("token")]
        public string Token { get; set; } = null!;
    }

    public class PhotoUploadInfo
    {
        [JsonProperty("token")]
        public string Token { get; set; } = null!;
    }

    // Ответ для Image загрузки
    public class ImageUploadResponse
    {
        /// <summary>
        /// Keyed by string, each entry holding one photo token; UploadResult.Photos uses the same
        /// dictionary type.
        /// </summary>
        [JsonProperty("photos")]
        public Dictionary<string, PhotoUploadInfo> Photos { get; set; } = null!;
    }

    public class UploadResult
    {
        /// <summary>
        /// FileType decides which of the fields below GetEffectiveToken and IsSuccess consult.
        /// </summary>
        public UploadFileType FileType { get; set; }
        public string? Token { get; set; }
        public long? FileId { get; set; }  // Для File загрузки
        public Dictionary<string, PhotoUploadInfo>? Photos { get; set; }  // Для Images
        public bool? XmlUploadConfirmed { get; set; }  // Для Video/Audio
        public string? RawResponse { get; set; }  // Оригинальный ответ для отладки

        // Метод для получения токена для отправки
        public string? GetEffectiveToken(string? preUploadToken = null)
        {
            // Video and audio prefer the token passed in by the caller, images take the token of
            // the first photo enumerated, and files or any other type return Token. When the
            // preferred source is missing the switch breaks out and Token is returned: an audio
            // result with preUploadToken null, or an image result with an empty Photos, gives
            // Token.
            switch (FileType)
            {
                case UploadFileType.Video:
                case UploadFileType.Audio:
                    // Для video/audio всегда используем preUploadToken если есть
                    if (!string.IsNullOrEmpty(preUploadToken))
                        return preUploadToken;
                    break;

                case UploadFileType.Image:
                    // Для images - первый токен из photos
                    if (Photos != null && Photos.Count > 0)
                        return Photos.Values.First()?.Token;
                    // A first photo entry that is null makes the ?. return null rather than
                    // falling back to Token.
                    break;

                case UploadFileType.File:
                    return Token;

                default:
                    return Token;
            }
            
            return Token;
        }

        // Проверка успешности для разных типов
        public bool IsSuccess()
        {
            // Each type has its own rule: video and audio succeed on a confirmed upload flag or a
            // non-empty Token; images need at least one photo; files need a FileId or a non-empty
            // Token. A file result with FileId 0 still counts, because only HasValue is tested.
            switch (FileType)
            {
                case UploadFileType.Video:
                case UploadFileType.Audio:
                    return XmlUploadConfirmed == true || !string.IsNullOrEmpty(Token);
                case UploadFileType.Image:
                    return Photos != null && Photos.Count > 0;
                case UploadFileType.File:
                    return FileId.HasValue || !string.IsNullOrEmpty(Token);
                default:
                    // Any FileType outside the four handled ones reports failure even when Token
                    // is set.
                    return false;
            }
        }
    }
    public class PinnedMessageResponse
    {
     
        /// <summary>
        /// Wraps the pinned message, read into the NewMessage shape defined below.
        /// </summary>
        [JsonProperty("message")]
        public NewMessage Message { get; set; } = null!;
    }

    public class NewMessage
    {
        [JsonProperty("sender")]
        public User Sender { get; set; } = null!;

        [JsonProperty("recipient")]
        public NewRecipient Recipient { get; set; } = null!;

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("body")]
        public PinnedMessageBody Body { get; set; } = null!;

        [JsonProperty("link")]
        public LinkedMessage Link { get; set; } = null!;

        [JsonProperty("url")]
        public string Url { get; set; } = null!;

        [JsonProperty("stat")]
        public MessageStat Stat { get; set; } = null!;
    }

    public class NewRecipient
    {
        [JsonProperty("chat_id")]
        public long ChatId { get; set; }

        [JsonProperty("chat_type")]
        public string ChatType { get; set; } = null!;
    }

    public class PinnedMessageBody
    {
        [JsonProperty("mid")]
        public string Mid { get; set; } = null!;

        [JsonProperty("seq")]
        public long Seq { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; } = null!;

        [JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; } = null!;
    }

    public class AdminResponse
    {
        [JsonProperty("members")]
        public List<ChatMember> Members { get; set; } = null!;

        [JsonProperty("marker")]
        public long? Marker { get; set; }
    }

    /// <summary>
    /// NullValueHandling.Ignore leaves out whichever of message or notification is null, so only
    /// the parts that are set are written.
    /// </summary>
    public class InlineButtonsRequest
    {
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public NewMessageBody? Message { get; set; }

        [JsonProperty("notification", NullValueHandling = NullValueHandling.Ignore)]
        public string? Notification { get; set; }

        /// <summary>
        /// Valid when a message body is present or the notification text is non-empty; an empty
        /// string counts as absent.
        /// </summary>
        public bool IsValid()
        {
            return Message != null || !string.IsNullOrEmpty(Notification);
        }
    }

    // Video specific classes
    public class VideoInfo
    {
        /// <summary>
        /// Token is optional, while Urls and Thumbnail are declared non-nullable but start as null
        /// until their keys are read.
        /// </summary>
        [JsonProperty("token")]
        public string? Token { get; set; }
 
        [JsonProperty("urls")]
        public VideoUrls Urls { get; set; } = null!;

        [JsonProperty("thumbnail")]
        public PhotoAttachmentPld Thumbnail { get; set; } = null!;

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }
    }
}
