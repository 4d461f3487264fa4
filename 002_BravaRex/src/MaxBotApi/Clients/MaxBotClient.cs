using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using MaxBotApi.Interfaces;
using MaxBotApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MaxBotApi.Clients
{
    /// <summary>
    /// The HTTP client of the Max Bot API: JSON through Newtonsoft with the models' converters, the
    /// access token in the Authorization header. BaseUrl points it at another server.
    /// </summary>
    public class MaxBotClient : IMaxBotClient
    {
        public const string DefaultBaseUrl = "https://platform-api.max.ru";
        private readonly HttpClient http;

        public MaxBotClient(string token, int timeout)
        {
            http = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 30) };
            http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
        }

        /// <summary>The API server; a setting, the public API by default.</summary>
        public string BaseUrl { get; set; } = DefaultBaseUrl;

        private static string Q(object value) => Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "");

        /// <summary>
        /// Sends one request and returns its answer's text; an answer other than 2xx throws
        /// MaxBotApiException with the status and the text.
        /// </summary>
        private string Send(HttpMethod method, string path, object? body = null, TimeSpan? timeout = null)
        {
            using var request = new HttpRequestMessage(method, BaseUrl.TrimEnd('/') + path);
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var cancel = new System.Threading.CancellationTokenSource(timeout ?? http.Timeout);
            using var response = http.SendAsync(request, cancel.Token).GetAwaiter().GetResult();
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                string message = text;
                try { message = (string?)JObject.Parse(text)["message"] ?? text; } catch { }
                throw new MaxBotApiException(message, (int)response.StatusCode, text);
            }
            return text;
        }

        private T Call<T>(HttpMethod method, string path, object? body = null) => JsonConvert.DeserializeObject<T>(Send(method, path, body))!;

        User IMaxBotClient.GetBotInfo() => Call<User>(HttpMethod.Get, "/me");

        ChatsResponse IMaxBotClient.GetChats(int count, long? marker) =>
            Call<ChatsResponse>(HttpMethod.Get, $"/chats?count={count}" + (marker.HasValue ? $"&marker={marker}" : ""));

        Chat IMaxBotClient.GetChatById(long chatId) => Call<Chat>(HttpMethod.Get, $"/chats/{chatId}");

        Chat IMaxBotClient.UpdateChat(long chatId, string? title, string? pin, bool? notify)
        {
            var body = new JObject();
            if (title != null) body["title"] = title;
            if (pin != null) body["pin"] = pin;
            if (notify.HasValue) body["notify"] = notify.Value;
            return Call<Chat>(HttpMethod.Patch, $"/chats/{chatId}", body);
        }

        ResponseBase IMaxBotClient.DeleteChat(long chatId) => Call<ResponseBase>(HttpMethod.Delete, $"/chats/{chatId}");

        ResponseBase IMaxBotClient.SendChatAction(long chatId, string action) => Call<ResponseBase>(HttpMethod.Post, $"/chats/{chatId}/actions", new { action });

        PinnedMessageResponse IMaxBotClient.GetPinnedMessage(long chatId) => Call<PinnedMessageResponse>(HttpMethod.Get, $"/chats/{chatId}/pin");

        ResponseBase IMaxBotClient.PinMessage(long chatId, string messageId, bool notify) =>
            Call<ResponseBase>(HttpMethod.Put, $"/chats/{chatId}/pin", new { message_id = messageId, notify });

        ResponseBase IMaxBotClient.UnpinMessage(long chatId) => Call<ResponseBase>(HttpMethod.Delete, $"/chats/{chatId}/pin");

        ChatMember IMaxBotClient.GetBotMembership(long chatId) => Call<ChatMember>(HttpMethod.Get, $"/chats/{chatId}/members/me");

        ResponseBase IMaxBotClient.RemoveBotFrom(long chatId) => Call<ResponseBase>(HttpMethod.Delete, $"/chats/{chatId}/members/me");

        AdminResponse IMaxBotClient.GetChatAdmins(long chatId) => Call<AdminResponse>(HttpMethod.Get, $"/chats/{chatId}/members/admins");

        ResponseBase IMaxBotClient.AddChatAdmin(long chatId, long userId, List<string> permissions) =>
            Call<ResponseBase>(HttpMethod.Post, $"/chats/{chatId}/members/admins", new { admins = new[] { new { user_id = userId, permissions } } });

        ResponseBase IMaxBotClient.RemoveChatAdmin(long chatId, long userId) => Call<ResponseBase>(HttpMethod.Delete, $"/chats/{chatId}/members/admins/{userId}");

        ChatMembersResponse IMaxBotClient.GetChatMembers(long chatId, List<long>? userIds, int count, long? marker) =>
            Call<ChatMembersResponse>(HttpMethod.Get, $"/chats/{chatId}/members?count={count}"
                + (userIds != null && userIds.Count > 0 ? "&user_ids=" + string.Join(",", userIds) : "")
                + (marker.HasValue ? $"&marker={marker}" : ""));

        AddMembersResponse IMaxBotClient.AddChatMember(long chatId, List<long>? userIds) =>
            Call<AddMembersResponse>(HttpMethod.Post, $"/chats/{chatId}/members", new { user_ids = userIds ?? new List<long>() });

        ResponseBase IMaxBotClient.RemoveChatMembers(long chatId, long userId, bool block) =>
            Call<ResponseBase>(HttpMethod.Delete, $"/chats/{chatId}/members?user_id={userId}&block={(block ? "true" : "false")}");

        /// <summary>
        /// The two-step upload: /uploads gives the upload URL (and, for video and audio, the
        /// token), the file goes there as multipart form data, and the upload server's answer
        /// confirms it: photo tokens for an image, a token for a file, an XML "retval" for video
        /// and audio. A failed try is repeated up to maxRetries times.
        /// </summary>
        UploadResult IMaxBotClient.SimpleUploadFile(string filePath, UploadFileType type, int maxRetries)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    var endpoint = Call<UploadEndpoint>(HttpMethod.Post, "/uploads?type=" + type.ToString().ToLowerInvariant());
                    using var form = new MultipartFormDataContent();
                    form.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "data", Path.GetFileName(filePath));
                    using var response = http.PostAsync(endpoint.Url, form).GetAwaiter().GetResult();
                    string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode) throw new MaxBotApiException("Upload failed", (int)response.StatusCode, text);

                    var result = new UploadResult { FileType = type, Token = endpoint.Token, RawResponse = text };
                    if (text.TrimStart().StartsWith("<"))
                    {
                        result.XmlUploadConfirmed = System.Xml.Linq.XDocument.Parse(text).Root?.Value.Trim() == "1";
                    }
                    else if (type == UploadFileType.Image)
                    {
                        result.Photos = JsonConvert.DeserializeObject<ImageUploadResponse>(text)!.Photos;
                    }
                    else
                    {
                        var answer = JObject.Parse(text);
                        result.FileId = (long?)answer["fileId"];
                        result.Token = (string?)answer["token"] ?? result.Token;
                    }
                    if (!result.IsSuccess()) throw new MaxBotApiException("Upload not confirmed", 0, text);
                    return result;
                }
                catch when (attempt < Math.Max(1, maxRetries))
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        MessagesResponse IMaxBotClient.GetMessagesByIds(string messageIds) => Call<MessagesResponse>(HttpMethod.Get, "/messages?message_ids=" + Q(messageIds));

        MessagesResponse IMaxBotClient.GetMessagesByPeriod(long chatId, DateTime? start, DateTime? end, int count) =>
            Call<MessagesResponse>(HttpMethod.Get, $"/messages?chat_id={chatId}&count={count}"
                + (start.HasValue ? "&from=" + new DateTimeOffset(start.Value).ToUnixTimeMilliseconds() : "")
                + (end.HasValue ? "&to=" + new DateTimeOffset(end.Value).ToUnixTimeMilliseconds() : ""));

        Message IMaxBotClient.SendMessageToUser(long userId, NewMessageBody body) => Call<MessageOneResponse>(HttpMethod.Post, $"/messages?user_id={userId}", body).Messages;

        Message IMaxBotClient.SendMessageToChat(long chatId, NewMessageBody body) => Call<MessageOneResponse>(HttpMethod.Post, $"/messages?chat_id={chatId}", body).Messages;

        /// <summary>The text given beside a body replaces the body's text.</summary>
        ResponseBase IMaxBotClient.EditMessage(string messageId, string? text, NewMessageBody? body)
        {
            body ??= new NewMessageBody();
            if (!string.IsNullOrEmpty(text)) body.Text = text;
            return Call<ResponseBase>(HttpMethod.Put, "/messages?message_id=" + Q(messageId), body);
        }

        ResponseBase IMaxBotClient.DeleteMessage(string messageId) => Call<ResponseBase>(HttpMethod.Delete, "/messages?message_id=" + Q(messageId));

        VideoInfo IMaxBotClient.GetVideoInfo(string videoToken) => Call<VideoInfo>(HttpMethod.Get, "/videos/" + Q(videoToken));

        ResponseBase IMaxBotClient.SendInlineButtonsAnswer(string callbackId, NewMessageBody? message, string? notification) =>
            Call<ResponseBase>(HttpMethod.Post, "/answers?callback_id=" + Q(callbackId), new InlineButtonsRequest { Message = message, Notification = notification });

        /// <summary>
        /// Long poll of /updates from the marker: message and button updates, up to count. Other
        /// kinds of update are left out rather than failing the batch; with isOnlyDialogs, only
        /// messages of dialogs (one-to-one chats) are kept.
        /// </summary>
        UpdatesResponse IMaxBotClient.WaitForMessage(int timeoutSeconds, long? marker, int count, bool isOnlyDialogs)
        {
            string text = Send(HttpMethod.Get, $"/updates?limit={count}&timeout={timeoutSeconds}&types=message_created,message_callback"
                + (marker.HasValue ? $"&marker={marker}" : ""), null, TimeSpan.FromSeconds(timeoutSeconds + 30));
            var answer = JObject.Parse(text);
            var updates = (answer["updates"] as JArray ?? new JArray())
                .Select(u => u.ToObject<UpdateBase>())
                .OfType<Update>()
                .Where(u => u.Message != null && (!isOnlyDialogs || u.Message.Recipient?.ChatType == "dialog"))
                .ToList();
            return new UpdatesResponse { Updates = updates, Marker = (long?)answer["marker"] };
        }

        /// <summary>
        /// Saves the attachments of the first update's message that have a URL: into the folder
        /// path (each under its own name; the saved paths joined with '|'), or, for a file path, the
        /// first one there.
        /// </summary>
        string IMaxBotClient.DownloadAttachments(string path, UpdatesResponse response, int timeout)
        {
            var saved = new List<string>();
            bool toFolder = Directory.Exists(path);
            int index = 0;
            foreach (var attachment in response.Attachments ?? new List<Attachment>())
            {
                string? url = attachment switch
                {
                    ImageAttachment a => a.Payload?.Url,
                    FileAttachment a => a.Payload?.Url,
                    VideoAttachment a => a.Payload?.Url,
                    AudioAttachment a => a.Payload?.Url,
                    _ => null
                };
                if (url == null) continue;
                string name = attachment is FileAttachment f && !string.IsNullOrEmpty(f.Filename) ? f.Filename : $"{attachment.Type}_{++index}";
                string target = toFolder ? Path.Combine(path, name) : path;
                using var cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 60));
                var bytes = http.GetByteArrayAsync(url, cancel.Token).GetAwaiter().GetResult();
                File.WriteAllBytes(target, bytes);
                saved.Add(target);
                if (!toFolder) break;
            }
            return string.Join("|", saved);
        }
    }
}
