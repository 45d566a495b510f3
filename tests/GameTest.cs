using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Martian;
using Martian.UI;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from nothing: no objects, the game's statics as at start-up, its own prefs file, the
/// host's scenes registered; the game-server stand-in runs in the test process on a free loopback port.
/// </summary>
public abstract class GameTest : IDisposable
{
    static Dictionary<FieldInfo, object> initialStatics;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    WebApplication server;
    protected readonly string prefsFile = Path.GetTempFileName();

    protected GameTest()
    {
        Restart();
        Console.SetOut(output);
    }

    /// <summary>The game starts again, as after quitting: its prefs file and the server stay.</summary>
    protected void Restart()
    {
        Engine.Reset();
        var fields = new[] { typeof(Game), typeof(Engine), typeof(PhotonNetwork) }.SelectMany(t => t.Assembly.GetTypes())
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral);
        initialStatics ??= fields.Where(f => !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
        foreach (var kv in initialStatics) kv.Key.SetValue(null, kv.Value);
        foreach (var f in fields.Where(f => f.IsInitOnly)) (f.GetValue(null) as IList)?.Clear();
        PlayerPrefs.path = prefsFile;
        if (server != null) PhotonNetwork.PhotonServerSettings.ServerPort = new Uri(server.Urls.First()).Port;
        Scenes.Register();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        server?.StopAsync().Wait();
    }

    /// <summary>Starts the game-server stand-in, seeded with example/accounts.json; Load points the game at it.</summary>
    protected void Server(int port = 0, params string[] args)
    {
        server = GameServer.Build(new[] { "--urls", "http://127.0.0.1:" + port, "--accounts", "accounts.json" }.Concat(args).ToArray());
        server.Start();
        PhotonNetwork.PhotonServerSettings.ServerPort = new Uri(server.Urls.First()).Port;
    }

    protected void StopServer() { server.StopAsync().Wait(); server = null; }

    /// <summary>Loads a scene as the host does, pointing a fresh GameData at the server.</summary>
    protected void Load(string scene)
    {
        Engine.LoadScene(scene);
        if (GameData.s != null && PhotonNetwork.PhotonServerSettings.ServerPort != 5055)
            GameData.s.settings.serverUrl = "http://127.0.0.1:" + PhotonNetwork.PhotonServerSettings.ServerPort + "/";
        Frames(1);
    }

    protected static void Frames(int count, float dt = 0.05f)
    {
        for (int i = 0; i < count; i++) Engine.Step(dt);
    }

    /// <summary>Steps frames until the condition holds, in real time, for at most ten seconds.</summary>
    protected static void Until(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Engine.Step(0.05f);
            Thread.Sleep(5);
        }
    }

    protected string Output => output.ToString();

    /// <summary>A page command, as the page sends it, to the scene's bridge.</summary>
    protected static void Page(string command, string payload = "{}")
    {
        var json = "{\"method\":\"unity.ui.command\",\"params\":{\"command\":\"" + command + "\",\"payload\":" + payload + "}}";
        var bridge = (Component)UnityEngine.Object.FindObjectOfType<LobbyUIBridge>() ?? UnityEngine.Object.FindObjectOfType<GarageUIBridge>();
        bridge.gameObject.SendMessage("HandleCommand", json);
    }

    /// <summary>The value last published under a path, as JSON text.</summary>
    protected string Published(string path)
    {
        string marker = "{\"path\":\"" + path + "\",\"value\":";
        int at = Output.LastIndexOf(marker, StringComparison.Ordinal);
        Assert.True(at >= 0, path + " was never published");
        int start = at + marker.Length, depth = 0, i = start;
        for (bool inString = false; ; i++)
        {
            char c = Output[i];
            if (inString) { if (c == '\\') i++; else if (c == '"') inString = false; continue; }
            if (c == '"') inString = true;
            else if (c == '{' || c == '[') depth++;
            else if (c == '}' || c == ']') { if (depth-- == 0) break; }
            else if (c == ',' && depth == 0) break;
        }
        return Output.Substring(start, i - start);
    }

    protected static GameObject Find(string name) => Engine.FindAny(name);

    /// <summary>A line of the host's standard input: click, hover, leave, type, show.</summary>
    protected static void Host(string line) => Program.Run(line);

    /// <summary>A request to the game-server stand-in, as another running game makes it: a GET without a body.</summary>
    protected string ToServer(string route, string body = null, string type = "application/x-www-form-urlencoded")
    {
        using var http = new System.Net.Http.HttpClient();
        string url = server.Urls.First() + "/" + route;
        if (body == null) return http.GetStringAsync(url).Result;
        var content = new System.Net.Http.StringContent(body, System.Text.Encoding.UTF8, type);
        return http.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Logs in through the page, in the Lobby, and waits for the reply.</summary>
    protected static void LogIn(string login, string password)
    {
        Until(() => NetworkStatus.status == NetStatus.Connected);
        Page("login", "{\"username\":\"" + login + "\",\"password\":\"" + password + "\"}");
        Until(() => !phpLogin.lockForms);
    }
}
