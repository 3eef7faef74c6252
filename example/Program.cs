// The host: plays MelonLoader and the game for the mod. It loads every mod by its MelonInfo
// registration (the one built from src/ and any DLL in ./Mods), starts the stand-in game's title
// scene, then runs frames on a fixed step, one input command a line from stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs mods through a text-driven frame loop: each stdin command queues input, and each Frame
/// delivers that input to the UI and the mods.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Every frame advances the clock by exactly this step, so one second is 60 frames.
    /// </summary>
    private const float Step = 1f / 60f;
    private static readonly List<MelonMod> Mods = new List<MelonMod>();
    private static Vector2 _mouse;
    /// <summary>
    /// UI pointer actions queued by commands; the next Frame runs them and then clears the list.
    /// </summary>
    private static readonly List<Action> Pointer = new List<Action>();
    /// <summary>
    /// IMGUI events queued for the next Frame's OnGUI passes. Frame adds a Repaint and then clears
    /// the list.
    /// </summary>
    private static readonly List<UnityEngine.Event> Events = new List<UnityEngine.Event>();
    /// <summary>
    /// Keys queued here are released at the end of the next frame, so "key" holds a key for exactly
    /// one frame.
    /// </summary>
    private static readonly List<KeyCode> ReleaseAfter = new List<KeyCode>();

    private static int Main()
    {
        // The mod built from source is listed first, so it is constructed and initialized before
        // any DLL from Mods.
        var assemblies = new List<Assembly> { Assembly.Load("BetterModMenu") };
        if (Directory.Exists("Mods"))
            assemblies.AddRange(Directory.GetFiles("Mods", "*.dll").OrderBy(f => f, StringComparer.Ordinal).Select(f => Assembly.LoadFrom(Path.GetFullPath(f))));
        foreach (var asm in assemblies)
        {
            var info = asm.GetCustomAttribute<MelonInfoAttribute>();
            if (info == null) continue;
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            Console.WriteLine("[MelonLoader] " + info.Name + " v" + info.Version + " by " + info.Author);
            Mods.Add(mod);
        }
        // Initialization starts only after every mod has been constructed. Guard logs a throwing
        // mod and carries on with the rest.
        foreach (var mod in Mods) Guard(mod.OnInitializeMelon);

        TitleScene.Load();
        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Splits at the first space only, so "type" keeps the spaces in its text.
            string[] a = line.Trim().Split(' ', 2);
            // Blank lines and lines starting with # are skipped and run no frame.
            if (a[0].Length == 0 || a[0].StartsWith("#")) continue;
            string rest = a.Length > 1 ? a[1] : string.Empty;
            // Tokens that fail to parse become 0, and four zeros are appended so n[0]..n[3] always
            // exist. For example, "click 10" gives {10, 0, 0, 0, 0}.
            float[] n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f)
                .Concat(new float[4]).ToArray();
            switch (a[0])
            {
                case "wait":
                    // "wait 0.5" gives 0.5/Step = 30, less 1e-3 is 29.999, and the ceiling is 30
                    // frames. The small offset stops float error just above 30 from adding a 31st
                    // frame. A missing, zero or negative time still runs one frame.
                    for (int i = Math.Max(1, (int)Math.Ceiling(n[0] / Step - 1e-3)); i > 0 && !Application.QuitRequested; i--) Frame();
                    continue;
                case "key": Key(rest, true); break;
                case "hold": Key(rest, false); break;
                case "release":
                    if (Enum.TryParse(rest, true, out KeyCode up)) { UnityEngine.Input.Release(up); Events.Add(new UnityEngine.Event(EventType.KeyUp, _mouse) { keyCode = up }); }
                    break;
                case "type":
                    foreach (char c in rest) Events.Add(new UnityEngine.Event(EventType.KeyDown, _mouse) { character = c });
                    break;
                // Down and up are queued for the same frame, so a click completes within one
                // frame.
                case "click": Press(n[0], n[1]); Release(n[0], n[1]); break;
                case "drag":
                    Press(n[0], n[1]);
                    Move(n[2], n[3], EventType.MouseDrag, (es, p) => es.PointerDrag(p));
                    Release(n[2], n[3]);
                    break;
                case "move": Move(n[0], n[1], EventType.MouseMove, (es, p) => es.PointerMove(p)); break;
                case "wheel":
                    Move(n[0], n[1], EventType.ScrollWheel, (es, p) => es.Scroll(p, n[2]));
                    // Move has just appended the ScrollWheel event, so it is the last one. An
                    // amount of 1 gives a delta of (0, -3).
                    Events[Events.Count - 1].delta = new Vector2(0f, -3f * n[2]);
                    break;
                // Runs a frame first so that the printed texts include the effects of all queued
                // input.
                case "screen": Frame(); PrintScreen(); continue;
                default: Console.WriteLine("[Host] unknown command: " + a[0]); continue;
            }
            // Every command that reaches the end of the switch is followed by one frame, which
            // delivers its queued input.
            Frame();
        }
        if (Application.QuitRequested) Console.WriteLine("[Host] Application.Quit: the game has closed");
        return 0;
    }

    // A point from the top-left (commands, IMGUI) to the UI's bottom-left screen space.
    private static Vector2 Ui(Vector2 p) => new Vector2(p.x, Screen.height - p.y);

    private static void Key(string name, bool releaseAfterFrame)
    {
        // An unknown key name queues nothing, and the line still runs a frame.
        if (!Enum.TryParse(name, true, out KeyCode k)) { Console.WriteLine("[Host] no such KeyCode: " + name); return; }
        UnityEngine.Input.Press(k);
        if (releaseAfterFrame) ReleaseAfter.Add(k);
        Events.Add(new UnityEngine.Event(EventType.KeyDown, _mouse) { keyCode = k });
    }

    private static void Move(float x, float y, EventType type, Action<EventSystem, Vector2> ui)
    {
        // The stored position is reused for later key, text and repaint events.
        _mouse = new Vector2(x, y);
        Events.Add(new UnityEngine.Event(type, _mouse));
        Vector2 p = Ui(_mouse);
        // The UI point is fixed now, but EventSystem.current is looked up only when Frame runs the
        // action, and the action does nothing if there is none.
        Pointer.Add(() => { var es = EventSystem.current; if (es != null) ui(es, p); });
    }

    private static void Press(float x, float y) => Move(x, y, EventType.MouseDown, (es, p) => es.PointerDown(p));
    private static void Release(float x, float y) => Move(x, y, EventType.MouseUp, (es, p) => es.PointerUp(p));

    /// <summary>One frame: time, input, the UI's pointer events, OnUpdate, coroutines, layout,
    /// then one OnGUI pass per input event and a repaint pass.</summary>
    private static void Frame()
    {
        Time.frameCount++;
        Time.unscaledDeltaTime = Step;
        // Time is computed from frameCount rather than accumulated: frame 60 gives 1.0.
        Time.realtimeSinceStartup = Time.unscaledTime = (float)(Time.frameCount * (double)Step);
        UnityEngine.Input.BeginFrame();
        // Pointer actions run before OnUpdate and coroutines within the same frame.
        foreach (var p in Pointer) Guard(p);
        foreach (var mod in Mods) Guard(mod.OnUpdate);
        Guard(MelonCoroutines.Process);
        Layout();
        // Added last, so each frame ends with a repaint pass even when no input arrived.
        Events.Add(new UnityEngine.Event(EventType.Repaint, _mouse));
        // Each event gets its own guarded pass over the OnGUI of every mod.
        foreach (var e in Events) Guard(() => GUI.ProcessEvent(e, Mods.Select(m => (Action)m.OnGUI)));
        Events.Clear();
        Pointer.Clear();
        // Keys from "hold" are not in this list and stay down until a "release" command.
        foreach (var k in ReleaseAfter) UnityEngine.Input.Release(k);
        ReleaseAfter.Clear();
    }

    private static void Layout()
    {
        foreach (var root in SceneManager.GetRootObjects())
            LayoutRebuilder.ForceRebuildLayoutImmediate(root.transform as RectTransform);
    }

    private static void Guard(Action a)
    {
        try { a(); }
        catch (Exception e) { Console.WriteLine("[MelonLoader] [Error] " + e); }
    }

    /// <summary>Every active UI text that no RectMask2D hides, then every text of the last IMGUI
    /// repaint: "x y text", the centre in screen pixels from the top-left.</summary>
    private static void PrintScreen()
    {
        Console.WriteLine("--- screen ---");
        // Rebuilds the layout first so that rect positions are current when read.
        Layout();
        foreach (var root in SceneManager.GetRootObjects())
            foreach (var g in root.GetComponentsInChildren<Graphic>(false))
            {
                // Graphics that are neither TMP_Text nor Text give null and are skipped.
                string text = g is TMP_Text t ? t.text : (g as Text)?.text;
                if (string.IsNullOrEmpty(text) || !g.enabled) continue;
                var rt = g.rectTransform;
                Vector2 c = rt.TransformPoint(rt.rect.center);
                if (!Visible(rt, c)) continue;
                // The centre is in bottom-left space, so y is flipped to the top-left space the
                // output uses.
                Print(c.x, Screen.height - c.y, text);
            }
        // IMGUI positions are already measured from the top-left.
        foreach (var kv in GUI.DrawnTexts) Print(kv.Key.x, kv.Key.y, kv.Value);
    }

    private static bool Visible(Transform t, Vector2 worldPoint)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<RectMask2D>() != null && t is RectTransform rt && !rt.rect.Contains(worldPoint - (Vector2)rt.position)) return false;
        return true;
    }

    private static void Print(float x, float y, string text) =>
        Console.WriteLine(Mathf.RoundToInt(x) + " " + Mathf.RoundToInt(y) + " " + text.Replace('\n', ' '));
}
