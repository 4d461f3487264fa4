/*
 * Defines the JSON shapes for message attachments, their payloads and inline keyboard buttons,
 * plus two Newtonsoft converters that rebuild the right subclass when reading. Each attachment and
 * button subclass reports a fixed Type string. On read, AttachmentConverter and ButtonConverter
 * load the whole JSON object, pick a concrete class from its "type" value, then let the serializer
 * fill that instance's [JsonProperty] members. A keyboard is an InlineKeyboardAttachment whose
 * payload holds rows of InlineButton, the base type ButtonConverter reads. Both converters only
 * read; writing falls back to ordinary serialization of the Type overrides and properties.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MaxBotApi.Models
{
    /// <summary>
    /// Photo reference that can carry an id, a token or a url; each member is nullable and starts
    /// as null, so keys missing from the JSON simply stay null.
    /// </summary>
    public class PhotoAttachmentPayload
    {
        [JsonProperty("photo_id")]
        public long? Photo_id { get; set; } = null!;
        [JsonProperty("token")]
        public string? Token { get; set; } = null!;
        [JsonProperty("url")]
        public string? Url { get; set; } = null!;
    }

    /// <summary>
    /// Received video: the url or token for the media sit inside Payload, while Thumbnail, Width,
    /// Height and Duration are read from keys beside it at the attachment's top level.
    /// </summary>
    public class VideoAttachment : Attachment
    {
        public override string Type => "video";

        [JsonProperty("payload")]
        public VideoPayload Payload { get; set; } = null!;

        [JsonProperty("thumbnail")]
        public Thumbnail? Thumbnail { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }
    }

    public class VideoPayload
    {
        [JsonProperty("url")]
        public string? Url { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }
    }

    public class Thumbnail
    {
        [JsonProperty("url")]
        public string? Url { get; set; }
    }

    public class AudioAttachment : Attachment
    {
        public override string Type => "audio";

        [JsonProperty("payload")]
        public AudioPayload Payload { get; set; } = null!;

        /// <summary>
        /// Declared non-nullable but starts as null, and stays null when the incoming JSON has no
        /// transcription key.
        /// </summary>
        [JsonProperty("transcription")]
        public string Transcription { get; set; } = null!;
    }

    public class AudioPayload
    {
        [JsonProperty("url")]
        public string? Url { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public override string Type => "file";

        [JsonProperty("payload")]
        public FilePayload Payload { get; set; } = null!;

        [JsonProperty("filename")]
        public string Filename { get; set; } = null!;

        /// <summary>
        /// Read as a long, so values beyond the int range still fit; a missing key leaves 0.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
    }

    public class FilePayload
    {
        [JsonProperty("url")]
        public string? Url { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }
    }

    public class StickerAttachment : Attachment
    {
        public override string Type => "sticker";

        [JsonProperty("payload")]
        public StickerPayload Payload { get; set; } = null!;

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }
    }

    public class StickerPayload
    {
        [JsonProperty("url")]
        public string? Url { get; set; }

        [JsonProperty("code")]
        public string? Code { get; set; }
    }

    /// <summary>
    /// Shared contact card; the name, phone and vCard text arrive inside Payload, with optional
    /// account details under max_info.
    /// </summary>
    public class ContactAttachment : Attachment
    {
        public override string Type => "contact";

        [JsonProperty("payload")]
        public ContactPayload Payload { get; set; } = null!;
    }

    public class ContactPayload
    {
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("contact_id")]
        public string? ContactId { get; set; }

        [JsonProperty("vcf_info")]
        public string? VcfInfo { get; set; }

        [JsonProperty("vcf_phone")]
        public string VcfPhone { get; set; } = null!;

        /// <summary>
        /// Filled only when the JSON carries a max_info object; otherwise stays null.
        /// </summary>
        [JsonProperty("max_info")]
        public ContactMaxInfo? MaxInfo { get; set; }
    }

    public class ContactMaxInfo
    {
        [JsonProperty("user_id")]
        public long UserId { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; } = null!;

        [JsonProperty("last_name")]
        public string LastName { get; set; } = null!;

        [JsonProperty("username")]
        public string? Username { get; set; }

        [JsonProperty("is_bot")]
        public bool IsBot { get; set; }

        [JsonProperty("last_activity_time")]
        public long LastActivityTime { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = null!;
    }

    public class CallbackButton : InlineButton
    {
        public override string Type => "callback";

        [JsonProperty("payload")]
        public string? Payload { get; set; }
    }

    public class LinkButton : InlineButton
    {
        public override string Type => "link";

        [JsonProperty("url")]
        public string Url { get; set; } = null!;
    }

    /// <summary>
    /// Quick is a plain bool, so a missing quick key reads as false.
    /// </summary>
    public class GeoButton : InlineButton
    {
        public override string Type => "request_geo_location";

        [JsonProperty("quick")]
        public bool Quick { get; set; }
    }

    /// <summary>
    /// Adds no fields; its JSON differs from other buttons only by its type string, as with
    /// MessageButton below.
    /// </summary>
    public class ContactButton : InlineButton
    {
        public override string Type => "request_contact";
    }

    public class MessageButton : InlineButton
    {
        public override string Type => "message";
    }

    /// <summary>
    /// ContactId is a non-nullable long that reads as 0 when absent, while WebApp and Payload start
    /// as null.
    /// </summary>
    public class OpenAppButton : InlineButton
    {
        public override string Type => "open_app";

        [JsonProperty("web_app")]
        public string WebApp { get; set; } = null!;

        [JsonProperty("contact_id")]
        public long ContactId { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; } = null!;
    }

    public class ClipboardButton : InlineButton
    {
        public override string Type => "clipboard";

        [JsonProperty("payload")]
        public string Payload { get; set; } = null!;
    }

    public class ShareAttachment : Attachment
    {
        public override string Type => "share";

        [JsonProperty("payload")]
        public SharePayload Payload { get; set; } = null!;

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("image_url")]
        public string? ImageUrl { get; set; }
    }

    public class SharePayload
    {
        [JsonProperty("url")]
        public string? Url { get; set; }

        [JsonProperty("token")]
        public string? Token { get; set; }
    }

    public class LocationAttachment : Attachment
    {
        public override string Type => "location";

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Outgoing file attachment that refers to an uploaded file by token under payload.file_token;
    /// it shares the file type string with FileAttachment, so reading such JSON through
    /// AttachmentConverter yields a FileAttachment instead.
    /// </summary>
    public class FileAttachmentRequest : Attachment
    {
         public override string Type => "file";

         [JsonProperty("payload")]
         public FileAttachmentPayload Payload { get; set; } = null!;

         /// <summary>
         /// The only constructor needs the token, so every instance is built with its payload
         /// already set.
         /// </summary>
         public FileAttachmentRequest(string fileToken)
         {
             Payload = new FileAttachmentPayload {FileToken = fileToken};
         }
    }

    public class FileAttachmentPayload
    {
        [JsonProperty("file_token")]
        public string? FileToken { get; set; }
    }

    public class InlineKeyboardAttachment : Attachment
    {
        public override string Type => "inline_keyboard";

        [JsonProperty("payload")]
        public KeyboardPayload Payload { get; set; } = null!;
    }

    /// <summary>
    /// Buttons is a grid: each inner list is one row of buttons, and the outer list holds the rows
    /// in order.
    /// </summary>
    public class KeyboardPayload
    {
        [JsonProperty("buttons")]
        public List<List<InlineButton>> Buttons { get; set; } = null!;
    }

    public class AttachmentConverter : JsonConverter
    {
        /// <summary>
        /// Claims Attachment and every type derived from it, so the converter serves the base type
        /// as well as the concrete subclasses.
        /// </summary>
        public override bool CanConvert(System.Type objectType)
        {
            return typeof(Attachment).IsAssignableFrom(objectType);
        }

        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // A JSON null is answered before loading, since JObject.Load would throw on a token
            // that does not start an object.
            if (reader.TokenType == JsonToken.Null)
                return null!;

            // The whole object is buffered so the type key can be read wherever it appears among
            // the properties; the buffer is replayed afterwards.
            var jsonObject = Newtonsoft.Json.Linq.JObject.Load(reader);
            var type = jsonObject["type"]?.ToString();

            // Picks the concrete class from the type string; for example
            // {"type":"location","latitude":1.5} creates a LocationAttachment. A missing type key,
            // or any string not listed, gives null.
            Attachment attachment = type switch
            {
                "image" => new ImageAttachment(),
                "video" => new VideoAttachment(),
                "audio" => new AudioAttachment(),
                "file" => new FileAttachment(),
                "sticker" => new StickerAttachment(),
                "contact" => new ContactAttachment(),
                "inline_keyboard" => new InlineKeyboardAttachment(),
                "share" => new ShareAttachment(),
                "location" => new LocationAttachment(),
                _ => null!
            };

            // Unknown kinds come back as null rather than throwing, so such an attachment shows up
            // as a null entry wherever a list of attachments is read through this converter.
            if (attachment == null)
                return null!;

            using (var newReader = jsonObject.CreateReader())
            {
                // Populate fills the instance chosen above from the buffered copy, matching keys
                // to [JsonProperty] names, so the subclass decided by the switch is kept.
                serializer.Populate(newReader, attachment);
            }

            return attachment;
        }

        /// <summary>
        /// With CanWrite false the serializer never calls WriteJson and writes attachments with its
        /// ordinary property serialization.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    public class ButtonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return typeof(InlineButton).IsAssignableFrom(objectType);
        }

        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null!;

            var jsonObject = Newtonsoft.Json.Linq.JObject.Load(reader);
            var type = jsonObject["type"]?.ToString();

            // Same scheme for buttons: {"type":"request_geo_location","quick":true} becomes a
            // GeoButton with Quick set, and unlisted type strings give null.
            InlineButton? button = type switch
            {
                "callback" => new CallbackButton(),
                "link" => new LinkButton(),
                "request_geo_location" => new GeoButton(),
                "request_contact" => new ContactButton(),
                "open_app" => new OpenAppButton(),
                "message" => new MessageButton(),
                "clipboard" => new ClipboardButton(),
                _ => null
            };

            if (button == null)
                return null;

            // Replays the buffered object into the chosen button so its payload, url or other keys
            // land on that subclass's properties.
            serializer.Populate(jsonObject.CreateReader(), button);
            return button;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    public class Image
    {
        [JsonProperty("url")]
        public string Url { get; set; } = null!;
    }
}
