// Stand-in for the Photon (PUN classic) client: only the members the game's scripts call. Its rooms live
// on the game-server stand-in (stubs/GameServer), at the address in PhotonServerSettings (this machine).
// Replies are handled on the main thread, in a hidden handler's Update, and PUN's callback messages go to
// every MonoBehaviour, as PUN sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>PUN's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }
}

public class ServerSettings
{
    public string ServerAddress = "127.0.0.1";
    public int ServerPort = 5055;
}

public class TypedLobby { }

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties = new Hashtable();
}

public class RoomInfo
{
    public string Name { get; internal set; }
    public int PlayerCount { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();

    internal static T From<T>(JsonNode node) where T : RoomInfo, new()
    {
        var room = new T { Name = (string)node["name"], PlayerCount = (int)node["playerCount"], MaxPlayers = (byte)(int)node["maxPlayers"] };
        foreach (var kv in node["props"].AsObject()) room.CustomProperties[kv.Key] = PhotonNetwork.Decode(kv.Value);
        return room;
    }
}

public class Room : RoomInfo
{
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var kv in propertiesToSet) CustomProperties[kv.Key] = kv.Value;
        PhotonNetwork.Send("rooms/props", new JsonObject { ["name"] = Name, ["props"] = PhotonNetwork.Encode(propertiesToSet) }, _ => { });
    }
}

public static class PhotonNetwork
{
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static bool connected { get; private set; }
    public static Room room { get; private set; }
    static RoomInfo[] rooms = new RoomInfo[0];
    static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
    static readonly List<(Task<string> reply, Action<string> then)> pending = new List<(Task<string>, Action<string>)>();
    static PhotonHandler handler;
    static float nextPoll;

    /// <summary>
    /// Unlike PUN, which starts connecting to its master server, this only makes the hidden handler
    /// and schedules an immediate room-list poll; connected turns true once a poll is answered.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (!handler)
        {
            var go = new GameObject("PhotonMono");
            handler = go.AddComponent<PhotonHandler>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }
        nextPoll = 0;
        return true;
    }

    public static RoomInfo[] GetRoomList() => rooms;

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        var body = new JsonObject
        {
            ["name"] = roomName ?? Guid.NewGuid().ToString("N"),
            ["maxPlayers"] = (int)roomOptions.MaxPlayers,
            ["visible"] = roomOptions.IsVisible,
            ["props"] = Encode(roomOptions.CustomRoomProperties),
        };
        Send("rooms/create", body, reply => Entered(reply, "OnCreatedRoom", "OnPhotonCreateRoomFailed"));
        return true;
    }

    /// <summary>
    /// Always returns true, where PUN returns false when the client is not ready to join; a refusal
    /// arrives only as OnPhotonJoinRoomFailed.
    /// </summary>
    public static bool JoinRoom(string roomName)
    {
        Send("rooms/join", new JsonObject { ["name"] = roomName }, reply => Entered(reply, null, "OnPhotonJoinRoomFailed"));
        return true;
    }

    static void Entered(string reply, string created, string failed)
    {
        if (reply == null) { Callback(failed, new object[] { (short)32758, "Game does not exist or is full" }); return; }
        room = RoomInfo.From<Room>(JsonNode.Parse(reply));
        if (created != null) Callback(created);
        Callback("OnJoinedRoom");
    }

    static void Callback(string method, object arg = null)
    {
        var targets = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToList();
        foreach (var go in targets) if (go) go.SendMessage(method, arg);
    }

    static string Url(string route) => "http://" + PhotonServerSettings.ServerAddress + ":" + PhotonServerSettings.ServerPort + "/" + route;

    internal static void Send(string route, JsonObject body, Action<string> then) =>
        pending.Add((Reply(http.PostAsync(Url(route), new StringContent(body.ToJsonString()))), then));

    static async Task<string> Reply(Task<HttpResponseMessage> request)
    {
        try
        {
            var r = await request;
            return r.IsSuccessStatusCode ? await r.Content.ReadAsStringAsync() : null;
        }
        catch (Exception) { return null; }
    }

    internal static JsonObject Encode(Hashtable props)
    {
        var o = new JsonObject();
        foreach (var kv in props ?? new Hashtable())
            o[kv.Key.ToString()] = new JsonObject { ["t"] = kv.Value?.GetType().Name, ["v"] = JsonValue.Create(kv.Value) };
        return o;
    }

    /// <summary>
    /// Only int, double, float, bool and string values come back; any other type decodes as null,
    /// whereas Photon carries types such as byte, long and arrays.
    /// </summary>
    internal static object Decode(JsonNode node) => (string)node["t"] switch
    {
        "Int32" => (int)node["v"],
        "Double" => (double)node["v"],
        "Single" => (float)node["v"],
        "Boolean" => (bool)node["v"],
        "String" => (string)node["v"],
        _ => null,
    };

    /// <summary>Runs on the main thread: the room list poll (which tells whether the server is there) and replies.</summary>
    internal class PhotonHandler : MonoBehaviour
    {
        Task<string> poll;

        void Update()
        {
            foreach (var op in pending.Where(p => p.reply.IsCompleted).ToList())
            {
                pending.Remove(op);
                op.then(op.reply.Result);
            }
            if (poll != null && poll.IsCompleted)
            {
                var list = poll.Result;
                poll = null;
                connected = list != null;
                if (list != null) rooms = JsonNode.Parse(list).AsArray().Select(RoomInfo.From<RoomInfo>).ToArray();
            }
            if (poll == null && Time.unscaledTime >= nextPoll)
            {
                nextPoll = Time.unscaledTime + 1f;
                poll = Reply(http.GetAsync(Url("rooms")));
            }
        }
    }
}
