// Stand-in for the Max Bot API server (a service that can't be had here), for loopback only. It
// keeps one bot, users (11 alice, 12 bob, 13 carol), a group chat 100 "Team" and the dialogs,
// members, admins, pins, messages, uploads and updates in memory, and answers each endpoint that
// MaxBotClient calls plus the upload and file URLs it hands out. A try or test posts what users do:
//   POST /stand-in/message  {"user_id":11,"text":"hi"}  (optional "chat_id" of a group, "file_name" + "content" in Base64)
//   POST /stand-in/callback {"user_id":11,"mid":"mid.5","payload":"yes"}
//   POST /stand-in/event    {"update_type":"bot_started","user_id":11}   (an update that is not a message)
// Run: dotnet MaxBotApi.dll [port] [token]; the default is 8082 and "max-test-token".
using System.Text.Json.Nodes;

namespace MaxBotApiStandIn
{
    public class MaxApiServer
    {
        private readonly object sync = new();
        private readonly string token;
        private readonly Dictionary<long, JsonObject> users = new();
        private readonly Dictionary<long, JsonObject> chats = new();
        private readonly Dictionary<long, List<JsonObject>> members = new();
        private readonly Dictionary<long, JsonObject> pins = new();
        private readonly List<JsonObject> messages = new();
        private readonly List<JsonObject> updates = new();
        private readonly Dictionary<string, string> uploads = new();
        private readonly Dictionary<string, (string type, string name, byte[] content)> files = new();
        private long seq = 1;
        private WebApplication app;

        public string Address { get; private set; }
        public JsonObject Bot { get; } = new() { ["user_id"] = 1L, ["first_name"] = "Stand-in bot", ["username"] = "stand_in_max_bot", ["is_bot"] = true };

        public MaxApiServer(string token)
        {
            this.token = token;
            foreach (var (id, name) in new[] { (11L, "alice"), (12L, "bob"), (13L, "carol") })
                users[id] = new JsonObject { ["user_id"] = id, ["first_name"] = char.ToUpper(name[0]) + name.Substring(1), ["username"] = name, ["is_bot"] = false };
            chats[100] = new JsonObject { ["chat_id"] = 100L, ["type"] = "chat", ["status"] = "active", ["title"] = "Team" };
            members[100] = new List<JsonObject> { Member(Bot, false), Member(users[11], true), Member(users[12], false) };
        }

        private static JsonObject Member(JsonObject user, bool admin)
        {
            var member = (JsonObject)user.DeepClone();
            member["is_admin"] = admin;
            member["is_owner"] = false;
            member["join_time"] = Now();
            member["permissions"] = admin ? new JsonArray("read_all_messages", "add_remove_members") : null;
            return member;
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static MaxApiServer Start(int port, string token)
        {
            var server = new MaxApiServer(token);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            server.Address = $"http://127.0.0.1:{port}";
            server.app = builder.Build();
            server.app.Map("/{**path}", async (HttpContext context) => await (await server.Handle(context)).ExecuteAsync(context));
            server.app.StartAsync().GetAwaiter().GetResult();
            return server;
        }

        public void Stop() => app.StopAsync().GetAwaiter().GetResult();

        private static IResult Json(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(), "application/json", statusCode: status);
        private static IResult Error(int status, string code, string message) => Json(new JsonObject { ["code"] = code, ["message"] = message }, status);
        private static IResult Success() => Json(new JsonObject { ["success"] = true });

        private async Task<IResult> Handle(HttpContext context)
        {
            var request = context.Request;
            string path = request.Path.Value.TrimEnd('/');
            string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && parts[0] == "upload") return await Upload(parts[1], request);
            if (parts.Length > 0 && parts[0] == "files")
                lock (sync) return files.TryGetValue(parts[1], out var file) ? Results.Bytes(file.content) : Results.NotFound();
            if (parts.Length > 0 && parts[0] == "stand-in") return StandIn(parts[1], await Body(request));
            if (request.Headers.Authorization.ToString() != token) return Error(401, "verify.token", "Invalid access_token");
            if (path == "/updates") return Json(await WaitUpdates(request.Query));
            var body = await Body(request);
            lock (sync)
            {
                try { return Api(request.Method, parts, request.Query, body); }
                catch (KeyNotFoundException ex) { return Error(404, "not.found", ex.Message); }
                catch (FormatException ex) { return Error(400, "proto.payload", ex.Message); }
            }
        }

        private static async Task<JsonObject> Body(HttpRequest request)
        {
            if (request.HasFormContentType) return new JsonObject();
            string text = await new StreamReader(request.Body).ReadToEndAsync();
            return text.Length == 0 ? new JsonObject() : (JsonObject)JsonNode.Parse(text);
        }

        private JsonObject Chat(long id) => chats.TryGetValue(id, out var chat) ? chat : throw new KeyNotFoundException($"Chat {id} not found");
        private JsonObject User(long id) => users.TryGetValue(id, out var user) ? user : throw new KeyNotFoundException($"User {id} not found");
        private JsonObject MessageById(string mid) => messages.FirstOrDefault(m => (string)m["body"]["mid"] == mid) ?? throw new KeyNotFoundException($"Message {mid} not found");
        private static long Id(string text) => long.TryParse(text, out long id) ? id : throw new FormatException("Invalid id: " + text);

        /// <summary>The dialog of the bot with a user, created on first use; its id is 1000 + the user's.</summary>
        private JsonObject Dialog(long userId)
        {
            var user = User(userId);
            if (!chats.ContainsKey(1000 + userId))
            {
                chats[1000 + userId] = new JsonObject { ["chat_id"] = 1000 + userId, ["type"] = "dialog", ["status"] = "active", ["title"] = null };
                members[1000 + userId] = new List<JsonObject> { Member(Bot, false), Member(user, false) };
            }
            return chats[1000 + userId];
        }

        private JsonObject NewMessage(JsonObject sender, JsonObject chat, JsonObject body)
        {
            var attachments = body["attachments"] as JsonArray ?? new JsonArray();
            foreach (var attachment in attachments.OfType<JsonObject>())
            {
                string fileToken = (string)attachment["payload"]?["token"];
                if (fileToken != null && files.TryGetValue(fileToken, out var file))
                {
                    attachment["payload"]["url"] = $"{Address}/files/{fileToken}";
                    if (attachment["type"]?.ToString() == "file") { attachment["filename"] = file.name; attachment["size"] = file.content.Length; }
                }
            }
            var message = new JsonObject
            {
                ["sender"] = sender.DeepClone(),
                ["recipient"] = new JsonObject { ["chat_id"] = chat["chat_id"].DeepClone(), ["chat_type"] = chat["type"].DeepClone(), ["user_id"] = (string)chat["type"] == "dialog" ? (long)chat["chat_id"] - 1000 : null },
                ["timestamp"] = Now(),
                ["body"] = new JsonObject { ["mid"] = "mid." + seq, ["seq"] = seq++, ["text"] = (string)body["text"], ["attachments"] = attachments.DeepClone() },
                ["stat"] = new JsonObject { ["views"] = 0 },
            };
            if (body["link"] is JsonObject link)
            {
                var linked = MessageById((string)link["mid"]);
                message["link"] = new JsonObject { ["type"] = (string)link["type"], ["sender"] = linked["sender"].DeepClone(), ["chat_id"] = linked["recipient"]["chat_id"].DeepClone(), ["message"] = linked["body"].DeepClone() };
            }
            messages.Add(message);
            return message;
        }

        private IResult Api(string method, string[] parts, IQueryCollection query, JsonObject body)
        {
            string route = string.Join("/", parts.Select((p, i) => i == 1 && parts[0] == "chats" ? "{id}" : i == 4 && parts[3] == "admins" ? "{uid}" : p));
            switch (method + " " + route)
            {
                case "GET me": return Json(Bot.DeepClone());
                case "GET chats":
                    return Json(new JsonObject { ["chats"] = new JsonArray(chats.Values.Select(c => c.DeepClone()).ToArray()), ["marker"] = null });
                case "GET chats/{id}": return Json(Chat(Id(parts[1])).DeepClone());
                case "PATCH chats/{id}":
                    {
                        var chat = Chat(Id(parts[1]));
                        if (body["title"] != null) chat["title"] = (string)body["title"];
                        if (body["pin"] != null) pins[(long)chat["chat_id"]] = MessageById((string)body["pin"]);
                        return Json(chat.DeepClone());
                    }
                case "DELETE chats/{id}": chats.Remove((long)Chat(Id(parts[1]))["chat_id"]); return Success();
                case "POST chats/{id}/actions": Chat(Id(parts[1])); return Success();
                case "GET chats/{id}/pin":
                    return Json(new JsonObject { ["message"] = pins.TryGetValue((long)Chat(Id(parts[1]))["chat_id"], out var pinned) ? pinned.DeepClone() : null });
                case "PUT chats/{id}/pin": pins[(long)Chat(Id(parts[1]))["chat_id"]] = MessageById((string)body["message_id"]); return Success();
                case "DELETE chats/{id}/pin": pins.Remove((long)Chat(Id(parts[1]))["chat_id"]); return Success();
                case "GET chats/{id}/members/me": return Json(Members(parts[1]).First(m => (long)m["user_id"] == 1).DeepClone());
                case "DELETE chats/{id}/members/me": Members(parts[1]).RemoveAll(m => (long)m["user_id"] == 1); return Success();
                case "GET chats/{id}/members/admins":
                    return Json(new JsonObject { ["members"] = new JsonArray(Members(parts[1]).Where(m => (bool)m["is_admin"]).Select(m => m.DeepClone()).ToArray()), ["marker"] = null });
                case "POST chats/{id}/members/admins":
                    foreach (var admin in body["admins"].AsArray())
                    {
                        var member = Members(parts[1]).FirstOrDefault(m => (long)m["user_id"] == (long)admin["user_id"]) ?? throw new KeyNotFoundException("Member not found");
                        member["is_admin"] = true;
                        member["permissions"] = admin["permissions"].DeepClone();
                    }
                    return Success();
                case "DELETE chats/{id}/members/admins/{uid}":
                    {
                        var member = Members(parts[1]).FirstOrDefault(m => (long)m["user_id"] == Id(parts[4])) ?? throw new KeyNotFoundException("Member not found");
                        member["is_admin"] = false;
                        member["permissions"] = null;
                        return Success();
                    }
                case "GET chats/{id}/members":
                    {
                        var ids = ((string)query["user_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Id).ToHashSet();
                        var list = Members(parts[1]).Where(m => ids.Count == 0 || ids.Contains((long)m["user_id"])).Take(int.Parse((string)query["count"] ?? "50"));
                        return Json(new JsonObject { ["members"] = new JsonArray(list.Select(m => m.DeepClone()).ToArray()), ["marker"] = null });
                    }
                case "POST chats/{id}/members":
                    {
                        var list = Members(parts[1]);
                        var failed = new JsonArray();
                        foreach (var id in body["user_ids"].AsArray().Select(n => (long)n))
                        {
                            if (!users.ContainsKey(id)) failed.Add(id);
                            else if (!list.Any(m => (long)m["user_id"] == id)) list.Add(Member(users[id], false));
                        }
                        return Json(new JsonObject { ["success"] = failed.Count == 0, ["failed_user_ids"] = failed });
                    }
                case "DELETE chats/{id}/members":
                    Members(parts[1]).RemoveAll(m => (long)m["user_id"] == Id(query["user_id"])); return Success();
                case "POST uploads":
                    {
                        string type = query["type"], id = Guid.NewGuid().ToString("N");
                        uploads[id] = type;
                        var endpoint = new JsonObject { ["url"] = $"{Address}/upload/{id}" };
                        if (type == "video" || type == "audio") endpoint["token"] = "tok" + id;
                        return Json(endpoint);
                    }
                case "GET messages":
                    {
                        IEnumerable<JsonObject> found = query.ContainsKey("message_ids")
                            ? ((string)query["message_ids"]).Split(',').Select(MessageById)
                            : messages.Where(m => (long)m["recipient"]["chat_id"] == (long)Chat(Id(query["chat_id"]))["chat_id"]
                                && (!query.ContainsKey("from") || (long)m["timestamp"] >= Id(query["from"])) && (!query.ContainsKey("to") || (long)m["timestamp"] <= Id(query["to"])))
                                .Reverse().Take(int.Parse((string)query["count"] ?? "50"));
                        return Json(new JsonObject { ["messages"] = new JsonArray(found.Select(m => m.DeepClone()).ToArray()) });
                    }
                case "POST messages":
                    {
                        var chat = query.ContainsKey("user_id") ? Dialog(Id(query["user_id"])) : Chat(Id(query["chat_id"]));
                        return Json(new JsonObject { ["message"] = NewMessage(Bot, chat, body).DeepClone() });
                    }
                case "PUT messages": Edit(MessageById(query["message_id"]), body); return Success();
                case "DELETE messages": messages.Remove(MessageById(query["message_id"])); return Success();
                case "POST answers":
                    {
                        var pressed = updates.FirstOrDefault(u => (string)u["callback"]?["callback_id"] == (string)query["callback_id"]) ?? throw new KeyNotFoundException("Callback not found");
                        // The answer's message replaces the pressed message's body, as PUT messages does.
                        if (body["message"] is JsonObject answer) Edit(MessageById((string)pressed["message"]["body"]["mid"]), answer);
                        return Success();
                    }
            }
            if (parts.Length == 2 && parts[0] == "videos")
            {
                if (!files.TryGetValue(parts[1], out var video)) throw new KeyNotFoundException("Video not found");
                return Json(new JsonObject { ["token"] = parts[1], ["urls"] = new JsonObject { ["mp4_720"] = $"{Address}/files/{parts[1]}" }, ["thumbnail"] = new JsonObject { ["photo_id"] = 0, ["url"] = $"{Address}/files/{parts[1]}" } });
            }
            return Error(404, "not.found", "Path not found");
        }

        /// <summary>A new body's text and attachments replace the message's, where it gives them.</summary>
        private static void Edit(JsonObject message, JsonObject body)
        {
            if (body["text"] != null) message["body"]["text"] = (string)body["text"];
            if (body["attachments"] != null) message["body"]["attachments"] = body["attachments"].DeepClone();
        }

        private List<JsonObject> Members(string chatId) => members.TryGetValue((long)Chat(Id(chatId))["chat_id"], out var list) ? list : throw new KeyNotFoundException("Chat not found");

        /// <summary>The upload URL: stores the file and answers as the upload server does for its type.</summary>
        private async Task<IResult> Upload(string id, HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var part = form.Files[0];
            using var content = new MemoryStream();
            await part.CopyToAsync(content);
            lock (sync)
            {
                if (!uploads.TryGetValue(id, out string type)) return Results.NotFound();
                string fileToken = type == "video" || type == "audio" ? "tok" + id : "f" + id;
                files[fileToken] = (type, part.FileName, content.ToArray());
                return type switch
                {
                    "image" => Json(new JsonObject { ["photos"] = new JsonObject { ["p" + id] = new JsonObject { ["token"] = fileToken } } }),
                    "file" => Json(new JsonObject { ["fileId"] = files.Count, ["token"] = fileToken }),
                    _ => Results.Text("<retval>1</retval>", "application/xml"),
                };
            }
        }

        private IResult StandIn(string what, JsonObject body)
        {
            lock (sync)
            {
                try
                {
                    var user = User((long)body["user_id"]);
                    JsonObject update;
                    if (what == "message")
                    {
                        var chat = body["chat_id"] != null ? Chat((long)body["chat_id"]) : Dialog((long)body["user_id"]);
                        var content = new JsonObject { ["text"] = (string)body["text"] };
                        if (body["file_name"] != null)
                        {
                            string fileToken = "in" + Guid.NewGuid().ToString("N");
                            files[fileToken] = ("file", (string)body["file_name"], Convert.FromBase64String((string)body["content"]));
                            content["attachments"] = new JsonArray(new JsonObject { ["type"] = "file", ["payload"] = new JsonObject { ["token"] = fileToken } });
                        }
                        update = new JsonObject { ["update_type"] = "message_created", ["timestamp"] = Now(), ["message"] = NewMessage(user, chat, content).DeepClone() };
                    }
                    else if (what == "callback")
                    {
                        var message = MessageById((string)body["mid"]);
                        update = new JsonObject
                        {
                            ["update_type"] = "message_callback",
                            ["timestamp"] = Now(),
                            ["callback"] = new JsonObject { ["callback_id"] = "cb" + seq++, ["payload"] = (string)body["payload"], ["timestamp"] = Now(), ["user"] = user.DeepClone() },
                            ["message"] = message.DeepClone(),
                        };
                    }
                    else
                    {
                        update = new JsonObject { ["update_type"] = (string)body["update_type"], ["timestamp"] = Now(), ["chat_id"] = Dialog((long)body["user_id"])["chat_id"].DeepClone(), ["user"] = user.DeepClone() };
                    }
                    updates.Add(update);
                    Monitor.PulseAll(sync);
                    return Json(update);
                }
                catch (KeyNotFoundException ex) { return Error(404, "not.found", ex.Message); }
            }
        }

        /// <summary>GET /updates: from the marker (an index), of the asked types, waiting up to timeout seconds.</summary>
        private Task<JsonNode> WaitUpdates(IQueryCollection query) => Task.Run<JsonNode>(() =>
        {
            int marker = int.Parse((string)query["marker"] ?? "0");
            int limit = int.Parse((string)query["limit"] ?? "100");
            var until = DateTime.UtcNow.AddSeconds(int.Parse((string)query["timeout"] ?? "30"));
            lock (sync)
            {
                while (updates.Count <= marker && DateTime.UtcNow < until) Monitor.Wait(sync, until - DateTime.UtcNow);
                var batch = updates.Skip(marker).Take(limit).ToList();
                return new JsonObject { ["updates"] = new JsonArray(batch.Select(u => u.DeepClone()).ToArray()), ["marker"] = marker + batch.Count };
            }
        });

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 8082, args.Length > 1 ? args[1] : "max-test-token");
            Console.WriteLine($"Max Bot API stand-in on {server.Address}; Ctrl+C stops it.");
            server.app.WaitForShutdown();
        }
    }
}
