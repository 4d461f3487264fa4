using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using MaxBotApi.Clients;
using MaxBotApi.Models;
using MaxBotApiStandIn;
using Newtonsoft.Json;
using Xunit;

namespace BravaRex.Tests
{
    /// <summary>MaxBotMessenger against the stand-in Max Bot API server on loopback.</summary>
    public class MaxTests : IDisposable
    {
        private const string Token = "max-test-token";
        private readonly MaxApiServer server = MaxApiServer.Start(new Random().Next(20000, 60000), Token);
        private readonly MaxBotMessenger max;
        private static readonly HttpClient http = new();

        public MaxTests()
        {
            max = new MaxBotMessenger(Token, 10) { BaseUrl = server.Address };
        }

        public void Dispose() => server.Stop();

        private JsonNode Post(string path, object body) =>
            JsonNode.Parse(http.PostAsync(server.Address + path, new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

        private static T Value<T>(MaxBotMessenger.InvokeResult result)
        {
            Assert.False(result.IsError, $"{result.Value}");
            return (T)result.Value;
        }

        [Fact]
        public void BotAndChats()
        {
            Assert.Equal("stand_in_max_bot", Value<MaxBotApi.Models.User>(max.MaxGetBotInfo()).Username);
            Assert.Contains(Value<ChatsResponse>(max.MaxGetChats()).Chats, c => c.ChatId == 100 && c.Title == "Team");
            Assert.Equal("Team 2", Value<Chat>(max.MaxUpdateChat("100", "Team 2")).Title);
            Assert.Equal("Team 2", Value<Chat>(max.MaxGetChatById("100")).Title);
            Assert.True(Value<ResponseBase>(max.MaxSendChatAction("100", "typing_on")).Success);

            var bad = max.MaxGetChatById("abc");
            Assert.True(bad.IsError);
            var missing = max.MaxGetChatById("999");
            Assert.Equal((true, "Chat 999 not found"), (missing.IsError, missing.Value));
            Assert.True(new MaxBotMessenger("wrong", 5) { BaseUrl = server.Address }.MaxGetBotInfo().IsError);

            Assert.True(Value<ResponseBase>(max.MaxDeleteChat("100")).Success);
            Assert.True(max.MaxGetChatById("100").IsError);
        }

        [Fact]
        public void MembersAndAdmins()
        {
            Assert.Equal(3, Value<ChatMembersResponse>(max.MaxGetChatMembers("100")).Members.Count);
            Assert.True(Value<AddMembersResponse>(max.MaxAddChatMembers("100", new List<string> { "13" })).Success);
            Assert.Equal(new long[] { 13 }, Value<ChatMembersResponse>(max.MaxGetChatMembers("100", new List<string> { "13" })).Members.Select(m => m.Id));

            Assert.Equal(new long[] { 11 }, Value<AdminResponse>(max.MaxGetChatAdmins("100")).Members.Select(m => m.Id));
            Assert.True(Value<ResponseBase>(max.MaxAddChatAdmin("100", "12", "read_all_messages,pin_message")).Success);
            var admins = Value<AdminResponse>(max.MaxGetChatAdmins("100")).Members;
            Assert.Equal(new List<string> { "read_all_messages", "pin_message" }, admins.Single(m => m.Id == 12).Permissions);
            Assert.True(max.MaxAddChatAdmin("100", "12", "").IsError);
            Assert.True(Value<ResponseBase>(max.MaxRemoveChatAdmin("100", "12")).Success);
            Assert.True(Value<ResponseBase>(max.MaxRemoveChatMember("100", "13")).Success);
            Assert.Equal(3, Value<ChatMembersResponse>(max.MaxGetChatMembers("100")).Members.Count);

            Assert.True(Value<ChatMember>(max.MaxGetBotMembership("100")).IsBot);
            Assert.True(Value<ResponseBase>(max.MaxRemoveBotFrom("100")).Success);
            Assert.True(max.MaxGetBotMembership("100").IsError);
        }

        [Fact]
        public void MessagesPinsAndHistory()
        {
            var builder = max.CreateMessageBuilder("Choose").SetFormat(TextFormat.Markdown);
            builder.AddButton(max.CreateCallbackButton("Yes", "yes")).AddButton(max.CreateLinkButton("Site", "https://example.org"), newRow: true);
            var sent = Value<Message>(max.MaxSendMessageToUser("11", builder.Build()));
            Assert.Equal(("Choose", "dialog", 11L), (sent.Body.Text, sent.Recipient.ChatType, sent.Recipient.UserId));
            var keyboard = (InlineKeyboardAttachment)sent.Body.Attachments.Single();
            Assert.Equal(("yes", "https://example.org"), (((CallbackButton)keyboard.Payload.Buttons[0][0]).Payload, ((LinkButton)keyboard.Payload.Buttons[1][0]).Url));

            var inChat = Value<Message>(max.MaxSendMessageToChat("100", max.CreateMessageBuilder("To the team").SetLink(sent.Body.Mid).Build()));
            Assert.Equal(sent.Body.Mid, inChat.Link.Message.Mid);
            Assert.Equal("reply", inChat.Link.Type);

            Assert.True(Value<ResponseBase>(max.MaxEditMessage(inChat.Body.Mid, "Edited", inChat)).Success);
            var read = Value<MessagesResponse>(max.MaxGetMessagesByIds(new List<string> { inChat.Body.Mid })).Messages.Single();
            Assert.Equal("Edited", read.Body.Text);
            Assert.Single(Value<MessagesResponse>(max.MaxGetChatMessages("100", DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1))).Messages);

            Assert.True(Value<ResponseBase>(max.MaxPinMessage("100", inChat.Body.Mid)).Success);
            Assert.Equal("Edited", Value<PinnedMessageResponse>(max.MaxGetPinnedMessage("100")).Message.Body.Text);
            Assert.True(Value<ResponseBase>(max.MaxUnpinMessage("100")).Success);
            Assert.Null(Value<PinnedMessageResponse>(max.MaxGetPinnedMessage("100")).Message);

            Assert.True(Value<ResponseBase>(max.MaxDeleteMessage(inChat.Body.Mid)).Success);
            Assert.True(max.MaxGetMessagesByIds(new List<string> { inChat.Body.Mid }).IsError);
            Assert.True(max.MaxSendMessageToUser("abc", builder.Build()).IsError);
        }

        [Fact]
        public void UploadsAttachAndDownload()
        {
            string file = Path.Combine(Path.GetTempPath(), "max-upload.txt");
            File.WriteAllText(file, "uploaded content");
            var image = Value<UploadResult>(max.MaxSimpleUploadFile(file, "image"));
            var video = Value<UploadResult>(max.MaxSimpleUploadFile(file, "video"));
            var document = Value<UploadResult>(max.MaxSimpleUploadFile(file, "file"));
            Assert.True(video.XmlUploadConfirmed);
            Assert.True(max.MaxSimpleUploadFile(file, "gif").IsError);

            var body = max.AddFileToBuilder(max.AddPhotoToBuilder(max.CreateMessageBuilder("with files"), image.GetEffectiveToken(), null, null), document.GetEffectiveToken()).Build();
            var sent = Value<Message>(max.MaxSendMessageToUser("12", body));
            Assert.Equal(2, sent.Body.Attachments.Count);
            Assert.Equal(video.GetEffectiveToken(), Value<VideoInfo>(max.MaxGetVideoInfo(video.GetEffectiveToken())).Token);

            Post("/stand-in/message", new { user_id = 12, text = "here", file_name = "report.txt", content = Convert.ToBase64String(Encoding.UTF8.GetBytes("report body")) });
            var updates = Value<UpdatesResponse>(max.MaxWaitForMessage(5));
            Assert.Equal(("here", "bob", true), (updates.Text, updates.From, updates.IsFile));
            string folder = Directory.CreateTempSubdirectory("max").FullName;
            var saved = Value<List<string>>(max.DownloadAttachments(folder, updates, 10));
            Assert.Equal("report body", File.ReadAllText(saved.Single()));
            Assert.Equal("", max.DownloadAttachments(folder, new UpdatesResponse { Updates = new List<Update>() }, 10).Value);
        }

        [Fact]
        public void UpdatesSkipOtherKindsAndCarryButtonPresses()
        {
            var sent = Value<Message>(max.MaxSendMessageToUser("11", max.CreateMessageBuilder("Press").AddButton(max.CreateCallbackButton("Go", "go")).Build()));
            Post("/stand-in/event", new { update_type = "bot_started", user_id = 11 });
            Post("/stand-in/message", new { user_id = 11, text = "first" });
            Post("/stand-in/message", new { user_id = 11, text = "in the group", chat_id = 100 });
            Post("/stand-in/callback", new { user_id = 11, mid = sent.Body.Mid, payload = "go" });

            var batch = Value<UpdatesResponse>(max.MaxWaitForMessage(5, null, 10, true));
            Assert.Equal(new[] { "first", "Press" }, batch.Updates.Select(u => u.Message.Body.Text));
            var press = batch.Updates[1].Callback;
            Assert.Equal(("go", 11L), (press.Payload, press.User.Id));
            Assert.True(Value<ResponseBase>(max.MaxSendInlineButtonsAnswer(press.CallbackId, max.CreateMessageBuilder("Done"), "ok")).Success);
            Assert.Equal("Done", Value<MessagesResponse>(max.MaxGetMessagesByIds(new List<string> { sent.Body.Mid })).Messages.Single().Body.Text);
            Assert.True(max.MaxSendInlineButtonsAnswer("cb-none").IsError);

            var all = Value<UpdatesResponse>(max.MaxWaitForMessage(5, "0", 10, false));
            Assert.Equal(3, all.Updates.Count);
            Assert.Equal(4L, all.Marker);
        }

        [Fact]
        public void ConvertersPickConcreteTypes()
        {
            var message = JsonConvert.DeserializeObject<Message>("{\"body\":{\"mid\":\"m1\",\"attachments\":[{\"type\":\"image\",\"payload\":{\"url\":\"u\"}},{\"type\":\"unknown\"},{\"type\":\"inline_keyboard\",\"payload\":{\"buttons\":[[{\"type\":\"request_geo_location\",\"text\":\"Where\",\"quick\":true}]]}}]}}");
            Assert.IsType<ImageAttachment>(message.Body.Attachments[0]);
            Assert.Null(message.Body.Attachments[1]);
            Assert.True(((GeoButton)((InlineKeyboardAttachment)message.Body.Attachments[2]).Payload.Buttons[0][0]).Quick);
            var built = JsonConvert.SerializeObject(max.CreateMessageBuilder("x").DisableNotify().AddLocation(1.5, 2).Build());
            Assert.Equal("{\"text\":\"x\",\"attachments\":[{\"type\":\"location\",\"latitude\":1.5,\"longitude\":2.0}],\"notify\":false}", built);
        }
    }
}
