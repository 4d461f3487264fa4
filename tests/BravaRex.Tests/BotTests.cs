using System.Collections;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Telegram;
using TelegramBotApi;
using Xunit;

namespace BravaRex.Tests
{
    /// <summary>ClassBot against the stand-in Bot API server on loopback.</summary>
    [Collection("Dialogs")]
    public class BotTests : IDisposable
    {
        private const string Token = "123456:TEST";
        private readonly BotApiServer server = BotApiServer.Start(new Random().Next(20000, 60000), Token);
        private static readonly HttpClient http = new();

        public void Dispose() => server.Stop();

        private JsonNode Post(string path, object body) =>
            JsonNode.Parse(http.PostAsync(server.Address + path, new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

        private ClassBot Connect()
        {
            var bot = new ClassBot { BaseUrl = server.Address };
            Assert.False(bot.CreateConnection(Token, 5).IsError);
            return bot;
        }

        private static BotMessage Receive(ClassBot bot)
        {
            for (int i = 0; i < 100; i++)
            {
                var message = bot.GetReceivedMessage();
                if (message != null) return message;
                Thread.Sleep(100);
            }
            throw new TimeoutException("Nothing arrived.");
        }

        private static BotMessage Sent(TLResult result)
        {
            Assert.False(result.IsError, result.ErrorMessage);
            return (BotMessage)result.Message;
        }

        [Fact]
        public void ConnectsDisconnectsAndReportsABadToken()
        {
            var bot = Connect();
            Assert.True(bot.IsConnected);
            Assert.Equal("stand_in_bot", bot.Username);
            bot.CloseConnection();
            Assert.False(bot.IsConnected);

            var bad = new ClassBot { BaseUrl = server.Address }.CreateConnection("999:WRONG", 5);
            Assert.True(bad.IsError);
            Assert.Contains("Unauthorized", bad.ErrorMessage);
        }

        [Fact]
        public void SendsEditsAndReceivesThroughTheServer()
        {
            var bot = Connect();
            Post("/stand-in/message", new { chat_id = 1001, username = "alice", text = "hello bot" });
            var incoming = Receive(bot);
            Assert.Equal(("hello bot", 1001L, "alice", false), (incoming.Text, incoming.ChatId, incoming.From, incoming.IsCallback));
            Assert.Equal(1001L, bot.GetListChats()["alice"]);

            var text = Sent(bot.SendText("@Alice", "", "plain"));
            Assert.Equal("plain", text.Text);
            var reply = Sent(bot.SendText("1001", incoming.Id.ToString(), "reply"));
            Assert.Equal(incoming.Id, reply.ReplyToMessage.Id);
            var buttons = Sent(bot.SendButton("alice", "", "choose", new Dictionary<string, string> { ["Yes"] = "y", ["No"] = "n" }, 2));
            Assert.Equal("choose", buttons.Text);
            Assert.Equal("+79001234567", Sent(bot.SendContact("alice", "", "+79001234567", "Bob", "Smith")).Raw.Contact.PhoneNumber);

            string file = Path.Combine(Path.GetTempPath(), "bot-file.txt");
            File.WriteAllText(file, "attached");
            var document = Sent(bot.SendFile("alice", "", file, "doc"));
            Assert.True(document.IsDocument);
            Assert.True(Sent(bot.SendPhoto("alice", "", file, "pic")).IsPhoto);
            Assert.True(Sent(bot.SendVoice("alice", "", file)).IsVoice);
            Assert.Equal("Video", Sent(bot.SendVideo("alice", "", file, "clip")).Type);

            Assert.Equal("edited", Sent(bot.EditText("alice", text.Id.ToString(), "edited")).Text);
            Assert.Equal("new caption", Sent(bot.EditCaption("alice", document.Id.ToString(), "new caption")).Raw.Caption);
            var edited = Sent(bot.EditButton("alice", buttons.Id.ToString(), "choose again", new Dictionary<string, string> { ["Maybe"] = "m" }, 1));
            Assert.Equal("m", edited.Raw.ReplyMarkup.InlineKeyboard.First().First().CallbackData);

            var stored = JsonNode.Parse(http.GetStringAsync(server.Address + "/stand-in/sent").Result).AsArray();
            Assert.Equal(8, stored.Count);
            Assert.Equal("edited", (string)stored[0]["text"]);

            Post("/stand-in/callback", new { chat_id = 1001, username = "alice", message_id = buttons.Id, data = "y" });
            var press = Receive(bot);
            Assert.Equal((true, "y", buttons.Id), (press.IsCallback, press.CallbackData, press.Id));

            // A name or id that the bot does not know reaches the server, which knows no such chat.
            foreach (string nobody in new[] { "@nobody", "4242" })
            {
                var unknown = bot.SendText(nobody, "", "lost");
                Assert.True(unknown.IsError);
                Assert.Contains("chat not found", unknown.ErrorMessage);
            }
            bot.CloseConnection();
        }

        [Fact]
        public void ReceivedFilesDownloadAndKnownChatsStayOnDisk()
        {
            var bot = Connect();
            Post("/stand-in/message", new { chat_id = 2002, username = "bob", text = "see attached", file_name = "report.txt", content = Convert.ToBase64String(Encoding.UTF8.GetBytes("report body")) });
            var message = Receive(bot);
            Assert.Equal(("report.txt", true, "see attached"), (message.FileName, message.IsFile, message.Raw.Caption));
            string target = Path.Combine(Path.GetTempPath(), "bot-download", "report.txt");
            Assert.False(bot.DownloadFile(message, target).IsError);
            Assert.Equal("report body", File.ReadAllText(target));

            bot.SetListChats(new Dictionary<string, long> { ["carol"] = 3003, ["bob"] = 2002 });
            bot.CloseConnection();
            var again = Connect();
            Hashtable chats = again.GetListChats();
            Assert.Equal((3003L, 2002L, 2), ((long)chats["carol"], (long)chats["bob"], chats.Count));
            again.CloseConnection();
        }

        [Fact]
        public void RetryRuleCountsAttemptsAndOnlyRetriesTimeouts()
        {
            int attempts = 1;
            Assert.True(new TimeoutException("Request timeout").CheckForRetry(ref attempts));
            Assert.False(new TimeoutException("timeout").CheckForRetry(ref attempts));
            attempts = 5;
            Assert.False(new InvalidOperationException("Bad Request").CheckForRetry(ref attempts));
            Assert.Equal(4, attempts);
            Assert.Equal("inner", new Exception("outer", new Exception("inner")).GetMessage());
        }

        [Fact]
        public void InformationWindowClosesOnItsTimeout()
        {
            var closed = User.Answer(() =>
            {
                BravaRex.Program.AvaloniaInitialize();
                var window = new WindowMessageInformation { Timeout = 1 };
                var started = DateTime.Now;
                window.ShowDialog("Done");
                return (window.text_message.Text, (DateTime.Now - started).TotalSeconds);
            }, () => { });
            Assert.Equal("Done", closed.Text);
            Assert.InRange(closed.Item2, 0.5, 10);

            var clicked = User.Answer(() =>
            {
                var window = new WindowMessageInformation();
                window.ShowDialog("Click OK");
                return window.IsClosed;
            }, () => User.Click("Sherpa RPA", 370, 180));
            Assert.True(clicked);
        }
    }
}
