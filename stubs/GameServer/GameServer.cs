// Stand-in for the game's servers: its PHP web service (accounts, news, leaders, chat, the newest client
// version) and the Photon room server (rooms and their custom properties), in memory, on this machine.
// Options: --urls http://127.0.0.1:PORT, --accounts FILE (a JSON array of accounts), --news FILE,
// --version N and --download-url URL (the newest client version and where to get it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public class Account
{
    public string Login { get; set; } = "";
    public string Password { get; set; } = "";
    public string Nickname { get; set; } = "";
    public int Xp { get; set; }
    public int MotorBucks { get; set; }
    public int Rank { get; set; }
    public string Country { get; set; } = "";
    public bool Moderator { get; set; }
    public bool ChatBanned { get; set; }
}

public class GameServer
{
    readonly List<Account> accounts = new List<Account>();
    readonly List<(int id, Account from, string text)> chat = new List<(int, Account, string)>();
    readonly Dictionary<string, DateTime> online = new Dictionary<string, DateTime>();
    readonly HashSet<string> kicked = new HashSet<string>();
    readonly Dictionary<string, JsonObject> rooms = new Dictionary<string, JsonObject>();
    string news = "";
    int newestVersion, nextMessageId = 1;
    string downloadUrl = "";

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var config = builder.Configuration;
        builder.WebHost.UseUrls(config["urls"] ?? "http://127.0.0.1:5055");
        var server = new GameServer
        {
            news = config["news"] != null ? File.ReadAllText(config["news"]) : "",
            newestVersion = int.TryParse(config["version"], out var v) ? v : 0,
            downloadUrl = config["download-url"] ?? "",
        };
        if (config["accounts"] != null)
            server.accounts.AddRange(JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(config["accounts"]),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }));
        var app = builder.Build();
        server.Map(app);
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Game-server stand-in listening on " + string.Join(", ", app.Urls)));
        return app;
    }

    void Map(WebApplication app)
    {
        Post(app, "/login", (f, me) => me == null ? Refuse("Wrong login or password.") : Reply(me));
        Post(app, "/register", (f, me) =>
        {
            string login = f["login"];
            if (login.Length == 0 || accounts.Any(a => a.Login == login)) return Refuse("That login is already taken.");
            var account = new Account { Login = login, Password = f["password"], MotorBucks = 1000, Nickname = f["nickname"].ToString() is { Length: > 0 } n ? n : login };
            accounts.Add(account);
            return Reply(account);
        });
        Post(app, "/country", (f, me) =>
        {
            if (me == null) return Refuse("Not logged in.");
            me.Country = f["code"];
            return Reply(me);
        });
        Post(app, "/bucks", (f, me) =>
        {
            int amount = int.TryParse(f["amount"], out var a) ? a : 0;
            if (me == null || me.MotorBucks + amount < 0) return Refuse("Not enough motor bucks.");
            me.MotorBucks += amount;
            return Reply(me);
        });
        Post(app, "/chat", (f, me) =>
        {
            if (me != null && !kicked.Contains(me.Login)) online[me.Login] = DateTime.UtcNow;
            var lines = chat.Select(m => $"M\t{m.id}\t{(m.from.ChatBanned ? 1 : 0)}\t{m.from.Login}\t{m.from.Nickname}\t{m.text}")
                .Concat(online.Where(o => DateTime.UtcNow - o.Value < TimeSpan.FromSeconds(10))
                    .Select(o => "O\t" + accounts.First(a => a.Login == o.Key).Nickname).OrderBy(line => line))
                .Concat(accounts.Where(a => a.Moderator).Select(a => "A\t" + a.Login));
            return Results.Text(string.Join("\n", lines));
        });
        Post(app, "/chat/send", (f, me) =>
        {
            if (me == null) return Refuse("Log in to chat.");
            if (me.ChatBanned) return Refuse("You are banned from the chat.", true);
            string text = f["text"].ToString().Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
            if (text.Length > 0) chat.Add((nextMessageId++, me, text));
            return Reply(me);
        });
        Post(app, "/chat/mod", (f, me) =>
        {
            if (me == null || !me.Moderator) return Refuse("Only a moderator may do that.");
            var target = int.TryParse(f["id"], out var id) ? chat.FirstOrDefault(m => m.id == id).from
                : accounts.FirstOrDefault(a => a.Login == f["target"]);
            if (target == null) return Refuse("No such message or player.");
            switch (f["action"].ToString())
            {
                case "delete": chat.RemoveAll(m => m.id == id || (id == 0 && m.from == target)); break;
                case "kick": kicked.Add(target.Login); online.Remove(target.Login); break;
                case "ban": target.ChatBanned = true; break;
                case "block": target.ChatBanned = true; chat.RemoveAll(m => m.from == target); break;
                default: return Refuse("Unknown action.");
            }
            return Reply(me);
        });
        app.MapGet("/news", () => { lock (this) return news; });
        app.MapGet("/leaders", () =>
        {
            lock (this) return string.Join("\n", accounts.OrderByDescending(a => a.Xp).Take(10).Select(a => a.Nickname + "\t" + a.Xp));
        });

        app.MapGet("/rooms", () => { lock (this) return Results.Text(new JsonArray(rooms.Values.Where(r => (bool)r["visible"]).Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json"); });
        Room(app, "/rooms/create", body =>
        {
            string name = (string)body["name"];
            if (rooms.ContainsKey(name)) return null;
            body["playerCount"] = 1;
            return rooms[name] = body;
        });
        Room(app, "/rooms/join", body =>
        {
            if (!rooms.TryGetValue((string)body["name"], out var room) || (int)room["playerCount"] >= (int)room["maxPlayers"]) return null;
            room["playerCount"] = (int)room["playerCount"] + 1;
            return room;
        });
        Room(app, "/rooms/props", body =>
        {
            if (!rooms.TryGetValue((string)body["name"], out var room)) return null;
            foreach (var kv in body["props"].AsObject().ToList()) room["props"][kv.Key] = kv.Value.DeepClone();
            return room;
        });
    }

    void Post(WebApplication app, string route, Func<IFormCollection, Account, IResult> handle) =>
        app.MapPost(route, async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (this)
            {
                var me = accounts.FirstOrDefault(a => a.Login == form["login"] && a.Password == form["password"]);
                return handle(form, me);
            }
        });

    void Room(WebApplication app, string route, Func<JsonObject, JsonObject> handle) =>
        app.MapPost(route, async (HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body)).AsObject();
            lock (this)
            {
                var room = handle(body);
                return room == null ? Results.Conflict() : Results.Text(room.ToJsonString(), "application/json");
            }
        });

    static IResult Refuse(string error, bool chatBanned = false) =>
        Results.Text(new JsonObject { ["ok"] = false, ["error"] = error, ["chatBanned"] = chatBanned }.ToJsonString(), "application/json");

    IResult Reply(Account a) => Results.Text(new JsonObject
    {
        ["ok"] = true, ["login"] = a.Login, ["nickname"] = a.Nickname, ["xp"] = a.Xp, ["motorBucks"] = a.MotorBucks,
        ["rank"] = a.Rank, ["country"] = a.Country, ["moderator"] = a.Moderator, ["chatBanned"] = a.ChatBanned,
        ["newestVersion"] = newestVersion, ["downloadUrl"] = downloadUrl,
    }.ToJsonString(), "application/json");
}
