// The host that starts the game: registers the scenes, starts in Lobby (or the scene named on the command
// line), runs the frame loop in real time and reads standard input, one command a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Martian.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Every command names its object by the name a scene method in Scenes gave it, and the frame loop
/// and the command runner share one thread.
/// </summary>
public static class Program
{
    /// <summary>
    /// Main returns 0 only when a "quit" line is taken. It registers the scenes, loads the first
    /// ones, starts the input reader and then steps frames for as long as it runs.
    /// </summary>
    public static int Main(string[] args)
    {
        // The scenes are registered before either LoadScene call, which names them.
        Scenes.Register();
        // The Lobby first, as the game starts: its managers outlive the change to a scene named here.
        Engine.LoadScene("Lobby");
        // A first argument of "Lobby" is skipped so the Lobby is not loaded a second time. Any
        // other name is loaded on top of the Lobby already started.
        if (args.Length > 0 && args[0] != "Lobby") Engine.LoadScene(args[0]);
        var lines = new BlockingCollection<string>();
        // Standard input is read on its own thread so the frame loop never blocks on ReadLine. At
        // the end of input a "quit" is queued, so the lines before it still run. IsBackground lets
        // the process end while the thread waits.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        // last is the time of the previous frame step. busyUntil is the time before which no new
        // command is taken, and a "wait" command moves it forward.
        double last = 0, busyUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            // At most one command is taken a frame, and none during a wait, while frames keep
            // stepping. For example, "wait 2" taken at 5.0 s sets busyUntil to 7.0, so the next
            // line runs at the first frame at or after 7.0 s.
            if (now >= busyUntil && lines.TryTake(out var command))
            {
                if (command.Trim() == "quit") return 0;
                busyUntil = now + Run(command.Trim());
            }
            // The step is the real time since the last frame. Each pass sleeps 15 ms, so there are
            // at most about 66 steps a second.
            Engine.Step((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
    }

    /// <summary>Runs one input line; gives the seconds to wait before the next.</summary>
    public static double Run(string line)
    {
        // A line starting with "{" goes whole to the page bridge's HandleCommand. The Lobby bridge
        // is looked for first, then the Garage one.
        if (line.StartsWith("{"))
        {
            var bridge = (Component)UnityEngine.Object.FindObjectOfType<LobbyUIBridge>() ?? UnityEngine.Object.FindObjectOfType<GarageUIBridge>();
            if (bridge == null) Console.WriteLine("[host] no page bridge in this scene");
            else bridge.gameObject.SendMessage("HandleCommand", line);
            return 0;
        }
        // The line is split into at most three words, so a typed text keeps its spaces. For
        // example, "type inputLogin my name" gives "type", "inputLogin" and "my name".
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return 0;
        switch (words[0])
        {
            // The seconds are parsed with the invariant culture, so "0.5" means half a second
            // whatever the machine's locale.
            case "wait": return double.Parse(words[1], CultureInfo.InvariantCulture);
            case "mouse": Engine.PressMouse(0); return 0;
            case "key": Engine.PressKey(Enum.Parse<KeyCode>(words[1], true)); return 0;
        }
        // The commands from here on act on the object named by the second word.
        var go = words.Length > 1 ? Engine.FindAny(words[1]) : null;
        if (go == null) { Console.WriteLine("[host] no object " + (words.Length > 1 ? words[1] : "named")); return 0; }
        switch (words[0])
        {
            case "click":
                var button = go.GetComponent<Button>();
                // onClick runs only on an interactable Button. The mouse down and up messages go
                // to every script on the object, so scripts that handle the mouse react as well.
                if (button != null && button.IsInteractable()) button.onClick.Invoke();
                go.SendMessage("OnMouseDown");
                go.SendMessage("OnMouseUp");
                break;
            case "hover":
                // The pointer handlers are called directly with a fresh event, and then the
                // matching OnMouse message is sent.
                foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
                go.SendMessage("OnMouseEnter");
                break;
            case "leave":
                foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
                go.SendMessage("OnMouseExit");
                break;
            case "type":
                var field = go.GetComponent<InputField>();
                string text = words.Length > 2 ? words[2] : "";
                // The text is set first and then onEndEdit is raised, as finishing an edit does.
                // With no third word the field is emptied.
                field.text = text;
                field.onEndEdit.Invoke(text);
                break;
            case "show":
                Console.WriteLine(Show(go));
                break;
            default:
                Console.WriteLine("[host] unknown command " + words[0]);
                break;
        }
        return 0;
    }

    static string Show(GameObject go)
    {
        string shown = "[show] " + go.name + (go.activeInHierarchy ? " active" : " inactive");
        // The label shown is the object's own Text, else its InputField's text component, else the
        // first direct child that has a Text.
        var text = go.GetComponent<Text>() ?? go.GetComponent<InputField>()?.textComponent ?? go.transform.Cast<Transform>().Select(t => t.GetComponent<Text>()).FirstOrDefault(t => t != null);
        if (text != null) shown += " text=" + SimpleJson.Escape(text.text) + " color=" + text.color;
        var image = go.GetComponent<Image>();
        if (image != null) shown += " image=" + (image.enabled ? "on" : "off") + " sprite=" + (image.sprite != null ? image.sprite.name : "none");
        var renderer = go.GetComponent<Renderer>();
        if (renderer != null) shown += " color=" + renderer.material.color;
        var selectable = go.GetComponent<Selectable>();
        if (selectable != null) shown += " interactable=" + selectable.interactable;
        return shown;
    }
}
