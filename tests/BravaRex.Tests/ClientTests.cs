using System.Text;
using TdLib;
using Telegram;
using Xunit;

namespace BravaRex.Tests
{
    /// <summary>The Telegram user client against the TdLib stand-in and its in-memory Telegram.</summary>
    [Collection("Dialogs")]
    public class ClientTests
    {
        private const string Title = "User authorization - Telegram - Sherpa RPA";
        // The login window is 400x200: a text box and its button on each of three rows.
        private const int BoxX = 175, ButtonX = 335, PhoneY = 26, CodeY = 78, PasswordY = 130;
        private static readonly string Database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "telegram", "client", "db");

        private static void Type(int y, string text, int buttonY)
        {
            User.Click(Title, BoxX, y);
            User.Xdotool($"type --delay 30 \"{text}\"");
            User.Click(Title, ButtonX, buttonY);
            Thread.Sleep(1500);
        }

        /// <summary>A client that has logged in once, so later connections start logged in.</summary>
        private static ClassClient LoggedIn()
        {
            var client = new ClassClient();
            if (!File.Exists(Path.Combine(Database, "session")))
                Assert.False(User.Answer(() => client.CreateConnection(5), () => { Type(PhoneY, "+7 900 123-45-67", PhoneY); Type(CodeY, "12345", CodeY); Type(PasswordY, "secret", PasswordY); }).IsError);
            else
                Assert.False(client.CreateConnection(5).IsError);
            return client;
        }

        [Fact]
        public void LogsInThroughTheWindowsAndAsksAgainForAWrongCode()
        {
            TelegramStandIn.Reset();
            if (Directory.Exists(Database)) Directory.Delete(Database, true);
            var client = new ClassClient();
            var result = User.Answer(() => client.CreateConnection(5), () =>
            {
                Type(PhoneY, "+7 900 123-45-67", PhoneY);
                Type(CodeY, "99999", CodeY);
                Type(CodeY, "12345", CodeY);
                Type(PasswordY, "secret", PasswordY);
            });
            Assert.False(result.IsError, result.ErrorMessage);
            Assert.True(client.IsConnected);
            Assert.Equal("test_account", client.Username);
            client.CloseConnection();

            var cancelled = User.Answer(() => { Directory.Delete(Database, true); return new ClassClient().CreateConnection(5); },
                () => User.Click(Title, ButtonX, 176));
            Assert.True(cancelled.IsError);
            Assert.Contains("cancelled", cancelled.ErrorMessage);
        }

        [Fact]
        public void OpensAPrivateChatSendsReadsAndDownloads()
        {
            TelegramStandIn.Reset();
            TelegramStandIn.AddUser(42, "Alice", "Smith", "alice", "79005550000");
            var client = LoggedIn();

            var alice = client.FindUser("@alice");
            Assert.Equal((42L, 42L, "Alice Smith"), (alice.User.Id, alice.Chat.Id, alice.Chat.GetTitle()));
            Assert.Equal(42L, client.FindUser("+7 900 555-00-00").User.Id);
            Assert.Null(client.FindUser("@nobody"));

            var sent = client.SendText("@alice", "hello Alice");
            Assert.False(sent.IsError, sent.ErrorMessage);
            var message = (ClientMessage)sent.Message;
            Assert.Equal(("hello Alice", "Alice Smith", "Text"), (message.Text, message.To, message.Type));
            Assert.True(client.SendText("@nobody", "lost").IsError);

            TelegramStandIn.PostMessage(42, "hi there");
            TelegramStandIn.PostFile(42, "report.txt", Encoding.UTF8.GetBytes("report body"), "the report");
            var text = client.GetReceivedMessage();
            var file = client.GetReceivedMessage();
            Assert.Null(client.GetReceivedMessage());
            Assert.Equal(("hi there", "Alice Smith", 42L, false), (text.Text, text.From, text.FromId, text.IsFile));
            Assert.Equal(("the report", true, "File"), (file.Text, file.IsDocument, file.Type));

            string target = Path.Combine(Path.GetTempPath(), "client-download", "report.txt");
            Assert.False(client.DownloadFile(file, target).IsError);
            Assert.Equal("report body", File.ReadAllText(target));
            Assert.True(client.DownloadFile(text, target).IsError);
            client.CloseConnection();
        }

        [Fact]
        public void ProxiesComeFromProxyIniAndPhoneNumbersKeepDigits()
        {
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "Setting", "proxy.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.WriteAllText(ini, "[Main]\nManualProxy=True\nAddress=proxy.local\nPort=1080\nType=2\nPassword=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("ee00")) + "\n");
            try
            {
                var proxy = new ClassProxy().GetWebProxy("https://core.telegram.org");
                Assert.Equal((true, "proxy.local", 1080, "ee00"), (proxy.IsMTPROTO, proxy.Address, proxy.Port, proxy.Password));
                TelegramStandIn.Reset();
                var client = LoggedIn();
                var added = Assert.Single(TelegramStandIn.Proxies);
                Assert.Equal("ee00", ((TdLib.TdApi.ProxyType.ProxyTypeMtproto)added.Type).Secret);
                client.CloseConnection();
            }
            finally
            {
                File.Delete(ini);
            }
            Assert.Equal("79001234567", "+7 (900) 123-45-67".ToFormatPhoneNumber());
            Assert.Equal("BDE1", ((dynamic)ClassTest.Get_Message_Headers1()).Subject);
        }
    }
}
