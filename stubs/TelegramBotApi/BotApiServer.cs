// Stand-in for Telegram's Bot API server (a service that can't be had here), for loopback only.
// It keeps one bot, its chats, messages and files in memory and answers the methods ClassBot
// calls (getMe, deleteWebhook, getUpdates with long poll, close, getChat, sendMessage,
// editMessageText, editMessageCaption, sendContact, sendDocument, sendPhoto, sendVoice, sendVideo,
// getFile, file download) in the Bot API's JSON. A try or test posts what users do:
//   POST /stand-in/message  {"chat_id":1001,"username":"alice","text":"hi"}  (optional "file_name" + "content" in Base64 sends a document, the text its caption)
//   POST /stand-in/callback {"chat_id":1001,"username":"alice","message_id":5,"data":"yes"}
//   GET  /stand-in/sent     every message the bot sent, as stored
// Run: dotnet TelegramBotApi.dll [port] [token]; the default is 8081 and "123456:TEST".
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelegramBotApi
{
    public class BotApiServer
    {
        private readonly object sync = new();
        private readonly string token;
        private readonly long botId;
        private readonly Dictionary<long, JsonObject> chats = new();
        private readonly List<JsonObject> sent = new();
        private readonly List<JsonObject> received = new();
        private readonly Dictionary<string, (string path, byte[] content)> files = new();
        private readonly List<JsonObject> updates = new();
        private int nextMessageId = 1, nextUpdateId = 1, nextFileId = 1;
        private WebApplication app;

        public BotApiServer(string token)
        {
            this.token = token;
            botId = long.Parse(token.Split(':')[0]);
        }

        public string Address { get; private set; }

        public static BotApiServer Start(int port, string token)
        {
            var server = new BotApiServer(token);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            server.app = builder.Build();
            server.app.MapPost("/bot{token}/{method}", (string token, string method, HttpRequest request) => server.Call(token, method, request));
            server.app.MapGet("/file/bot{token}/{**path}", (string token, string path) =>
            {
                lock (server.sync)
                {
                    var file = server.files.Values.FirstOrDefault(f => f.path == path);
                    return token != server.token || file.content == null ? Results.NotFound() : Results.Bytes(file.content);
                }
            });
            server.app.MapPost("/stand-in/message", async (HttpRequest request) => Results.Text(server.PostMessage(await Body(request)).ToJsonString(), "application/json"));
            server.app.MapPost("/stand-in/callback", async (HttpRequest request) => Results.Text(server.PostCallback(await Body(request)).ToJsonString(), "application/json"));
            server.app.MapGet("/stand-in/sent", () => { lock (server.sync) return Results.Text(new JsonArray(server.sent.Select(m => m.DeepClone()).ToArray()).ToJsonString(), "application/json"); });
            server.app.StartAsync().GetAwaiter().GetResult();
            server.Address = $"http://127.0.0.1:{port}";
            return server;
        }

        public void Stop() => app.StopAsync().GetAwaiter().GetResult();

        private static async Task<JsonObject> Body(HttpRequest request) => (JsonObject)JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());

        private static IResult Ok(JsonNode result) => Results.Text(new JsonObject { ["ok"] = true, ["result"] = result }.ToJsonString(), "application/json");

        private static IResult Fail(int code, string description) =>
            Results.Text(new JsonObject { ["ok"] = false, ["error_code"] = code, ["description"] = description }.ToJsonString(), "application/json", statusCode: code);

        private JsonObject BotUser() => new() { ["id"] = botId, ["is_bot"] = true, ["first_name"] = "Stand-in bot", ["username"] = "stand_in_bot" };

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>The parameters of a call: its JSON body, or its form with the uploaded files.</summary>
        private static async Task<(JsonObject args, IFormFileCollection files)> Arguments(HttpRequest request)
        {
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                var args = new JsonObject();
                foreach (var field in form)
                {
                    string value = field.Value.ToString();
                    try { args[field.Key] = value.StartsWith("{") || value.StartsWith("[") ? JsonNode.Parse(value) : JsonValue.Create(value); }
                    catch { args[field.Key] = value; }
                }
                return (args, form.Files);
            }
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            return (body.Length == 0 ? new JsonObject() : (JsonObject)JsonNode.Parse(body), null);
        }

        private async Task<IResult> Call(string callToken, string method, HttpRequest request)
        {
            if (callToken != token) return Fail(401, "Unauthorized");
            var (args, upload) = await Arguments(request);
            if (method == "getUpdates") return Ok(await WaitUpdates(args));
            lock (sync)
            {
                switch (method)
                {
                    case "getMe": return Ok(BotUser());
                    case "deleteWebhook":
                    case "close": return Ok(true);
                    case "getFile":
                        {
                            string id = (string)args["file_id"];
                            if (!files.TryGetValue(id, out var file)) return Fail(400, "Bad Request: invalid file_id");
                            return Ok(new JsonObject { ["file_id"] = id, ["file_unique_id"] = "u" + id, ["file_size"] = file.content.Length, ["file_path"] = file.path });
                        }
                }
                var chat = FindChat(args["chat_id"]);
                if (chat == null) return Fail(400, "Bad Request: chat not found");
                switch (method)
                {
                    case "getChat":
                        {
                            var info = (JsonObject)chat.DeepClone();
                            info["accent_color_id"] = 0;
                            info["max_reaction_count"] = 11;
                            return Ok(info);
                        }
                    case "editMessageText":
                    case "editMessageCaption":
                        {
                            var message = sent.FirstOrDefault(m => (long)m["chat"]["id"] == (long)chat["id"] && (int)m["message_id"] == (int)args["message_id"]);
                            if (message == null) return Fail(400, "Bad Request: message to edit not found");
                            if (method == "editMessageText") message["text"] = (string)args["text"];
                            else message["caption"] = (string)args["caption"];
                            if (args["reply_markup"] != null) message["reply_markup"] = args["reply_markup"].DeepClone();
                            message["edit_date"] = Now();
                            return Ok(message.DeepClone());
                        }
                    case "sendMessage":
                    case "sendContact":
                    case "sendDocument":
                    case "sendPhoto":
                    case "sendVoice":
                    case "sendVideo":
                        {
                            var message = NewMessage(chat, BotUser());
                            if (method == "sendMessage") message["text"] = (string)args["text"];
                            if (method == "sendContact")
                                message["contact"] = new JsonObject { ["phone_number"] = (string)args["phone_number"], ["first_name"] = (string)args["first_name"], ["last_name"] = (string)args["last_name"] };
                            if (upload != null && upload.Count > 0)
                            {
                                var part = upload[0];
                                using var content = new MemoryStream();
                                part.CopyTo(content);
                                AttachFile(message, method.Substring(4).ToLower(), part.FileName, content.ToArray());
                            }
                            if (args["caption"] != null) message["caption"] = (string)args["caption"];
                            foreach (var key in new[] { "reply_markup", "message_thread_id" })
                                if (args[key] != null) message[key] = args[key].DeepClone();
                            if (args["reply_parameters"] != null)
                                message["reply_to_message"] = sent.Concat(received).FirstOrDefault(m => (int)m["message_id"] == (int)args["reply_parameters"]["message_id"])?.DeepClone();
                            sent.Add(message);
                            return Ok(message.DeepClone());
                        }
                }
            }
            return Fail(404, "Not Found: method not found");
        }

        /// <summary>A chat by its id or "@username"; null when the bot has not met it.</summary>
        private JsonObject FindChat(JsonNode chatId)
        {
            string key = chatId?.ToString() ?? "";
            if (long.TryParse(key, out long id)) return chats.GetValueOrDefault(id);
            return chats.Values.FirstOrDefault(c => "@" + (string)c["username"] == key);
        }

        private JsonObject NewMessage(JsonObject chat, JsonObject from) => new()
        {
            ["message_id"] = nextMessageId++,
            ["date"] = Now(),
            ["chat"] = chat.DeepClone(),
            ["from"] = from,
        };

        /// <summary>Stores the file and puts it on the message as a document, photo, voice or video.</summary>
        private void AttachFile(JsonObject message, string kind, string fileName, byte[] content)
        {
            string id = "file" + nextFileId++;
            files[id] = ($"{kind}s/{id}_{fileName}", content);
            var file = new JsonObject { ["file_id"] = id, ["file_unique_id"] = "u" + id, ["file_size"] = content.Length };
            switch (kind)
            {
                case "photo":
                    file["width"] = 1; file["height"] = 1;
                    message["photo"] = new JsonArray(file);
                    return;
                case "voice": file["duration"] = 1; break;
                case "video": file["duration"] = 1; file["width"] = 1; file["height"] = 1; file["file_name"] = fileName; break;
                default: file["file_name"] = fileName; break;
            }
            message[kind] = file;
        }

        private JsonObject User(JsonObject body) => new()
        {
            ["id"] = (long)body["chat_id"],
            ["is_bot"] = false,
            ["first_name"] = (string)body["first_name"] ?? (string)body["username"],
            ["username"] = (string)body["username"],
        };

        /// <summary>A user writes to the bot: the chat becomes known and the message arrives through getUpdates.</summary>
        public JsonObject PostMessage(JsonObject body)
        {
            lock (sync)
            {
                long id = (long)body["chat_id"];
                var chat = chats[id] = new JsonObject { ["id"] = id, ["type"] = "private", ["username"] = (string)body["username"], ["first_name"] = (string)body["username"] };
                var message = NewMessage(chat, User(body));
                if (body["text"] != null) message[body["file_name"] != null ? "caption" : "text"] = (string)body["text"];
                if (body["file_name"] != null) AttachFile(message, "document", (string)body["file_name"], Convert.FromBase64String((string)body["content"]));
                received.Add(message);
                updates.Add(new JsonObject { ["update_id"] = nextUpdateId++, ["message"] = message.DeepClone() });
                Monitor.PulseAll(sync);
                return message;
            }
        }

        /// <summary>A user presses a button under one of the bot's messages.</summary>
        public JsonObject PostCallback(JsonObject body)
        {
            lock (sync)
            {
                var message = sent.First(m => (int)m["message_id"] == (int)body["message_id"]);
                var callback = new JsonObject
                {
                    ["id"] = "cb" + nextUpdateId,
                    ["from"] = User(body),
                    ["chat_instance"] = "ci" + body["chat_id"],
                    ["data"] = (string)body["data"],
                    ["message"] = message.DeepClone(),
                };
                updates.Add(new JsonObject { ["update_id"] = nextUpdateId++, ["callback_query"] = callback });
                Monitor.PulseAll(sync);
                return callback;
            }
        }

        /// <summary>getUpdates: drops the updates below offset and waits up to timeout seconds for new ones.</summary>
        private Task<JsonNode> WaitUpdates(JsonObject args) => Task.Run<JsonNode>(() =>
        {
            long offset = (long?)args["offset"] ?? 0;
            int timeout = (int?)args["timeout"] ?? 0;
            var until = DateTime.UtcNow.AddSeconds(timeout);
            lock (sync)
            {
                updates.RemoveAll(u => (int)u["update_id"] < offset);
                while (updates.Count == 0 && DateTime.UtcNow < until)
                    Monitor.Wait(sync, until - DateTime.UtcNow);
                return new JsonArray(updates.Select(u => u.DeepClone()).ToArray());
            }
        });

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 8081, args.Length > 1 ? args[1] : "123456:TEST");
            Console.WriteLine($"Bot API stand-in on {server.Address}; Ctrl+C stops it.");
            server.app.WaitForShutdown();
        }
    }
}
