// Typed commands, one a line; the player and the tests run them through Commands.Run.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>
    /// Read by the main loop to end the session. Boot puts it back to false, so a new run never
    /// starts already stopped.
    /// </summary>
    public static bool Stopped;              // set by `quit`
    /// <summary>
    /// Integer division gives 16, not 16.67, so pacing runs slightly faster than 60 frames a
    /// second.
    /// </summary>
    public static int FrameMs = 1000 / 60;    // real time per frame; 0 runs frames as fast as they go
    /// <summary>
    /// Started once, when the class is first used, and never reset by Boot. nextFrameAt is measured
    /// against its elapsed milliseconds.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long nextFrameAt;
    /// <summary>
    /// Guards the Debug.Logged subscription. Repeated Boot calls then add the handler only once;
    /// otherwise each Boot would print every error one more time.
    /// </summary>
    static bool listening;

    // A fresh start: settings, engine and the game's statics as a new process has them, scenes registered.
    public static void Boot(string server, string dataDir)
    {
        // API and resource server share one base with trailing slashes removed, so a URL typed
        // with a final "/" is stored without it.
        GlobalManager.api_svr = GlobalManager.res_svr = server.TrimEnd('/');
        Directory.CreateDirectory(dataDir);
        // CreateDirectory does nothing if the folder exists. Storing the full path resolves a
        // relative argument such as ./data once, against the current directory.
        Engine.DataPath = Path.GetFullPath(dataDir);
        Engine.Reset();
        // Logging stays quiet unless SLOT_LOG is exactly "1"; unset or any other value keeps it
        // quiet.
        Debug.Quiet = Environment.GetEnvironmentVariable("SLOT_LOG") != "1";
        if (!listening)
        {
            listening = true;   // script errors stay visible while Debug.Log is quiet
            Debug.Logged += (type, msg) =>
            {
                // Only errors and exceptions get through while quiet. Each is cut to its first
                // three lines, trimmed and joined by " | ", so a stack trace prints as one line.
                if (Debug.Quiet && (type == LogType.Exception || type == LogType.Error))
                    Console.WriteLine("error: " + string.Join(" | ", msg.Split('\n').Take(3).Select(l => l.Trim())));
            };
        }
        Stopped = false;
        // Statics outlive a Boot call within one process, so the user, currencies and flags are
        // put back to what a new process starts with.
        GlobalManager.token = GlobalManager.userNo = GlobalManager.userId = GlobalManager.login = null;
        GlobalManager.credit = 0;
        GlobalManager.vip = GlobalManager.vip_lv = GlobalManager.lst = GlobalManager.fst = GlobalManager.gem = GlobalManager.prmt_buy = 0;
        GlobalManager.vip_bonus_list = GlobalManager.daily_bonus_list = GlobalManager.pushResult = null;
        GlobalManager.prmt_img = GlobalManager.prmt_id = null;
        GlobalManager.daily_chk = false;
        GlobalManager.sound_trigger = GlobalManager.prmt_day = true;
        GlobalManager.guestId = string.Empty;
        GlobalManager.cookie.Clear();
        // The lists are cleared in place, not replaced, so any other reference to them sees them
        // empty too.
        foreach (var l in new[] { GlobalManager.normalMathIds, GlobalManager.freeSpinMathIds, GlobalManager.luckySpinsMathIds, GlobalManager.luckyTimeMathIds }) l.Clear();
        foreach (var l in new[] { GlobalManager.normalMathData, GlobalManager.freeSpinMathData, GlobalManager.luckySpinsMathData, GlobalManager.luckyTimeMathData, GlobalManager.bonusMath }) l.Clear();
        Shop.vip_bonus.Clear();
        Shop.vip_bonus_list.Clear();
        Shop.shop_list.Clear();
        // Cleared before Register because the scene builders add their fill images to it again.
        Scenes.Filled.Clear();
        // Hands the three builder methods to the engine under scene indexes 0, 1 and 2.
        Scenes.Register();
    }

    // One frame, paced to real time when FrameMs > 0. Script errors are printed, the game goes on.
    public static void Step()
    {
        // A script error in a frame is printed and the loop goes on with the next frame.
        try { Engine.Frame(); }
        catch (Exception e) { Console.WriteLine("error in frame: " + Describe(e)); }
        // With FrameMs at 0 or below there is no sleep at all.
        if (FrameMs <= 0) return;
        // The deadline moves one frame per step, but the Max keeps it at most one frame behind the
        // clock. Example: clock 1000, deadline 500, FrameMs 16 gives max(516, 984) = 984, so the
        // sleep is negative and the frame runs at once. A long stall does not cause a burst of
        // unpaced catch-up frames.
        nextFrameAt = Math.Max(nextFrameAt + FrameMs, clock.ElapsedMilliseconds - FrameMs);
        long sleep = nextFrameAt - clock.ElapsedMilliseconds;
        // Sleeps only when the deadline is still ahead.
        if (sleep > 0) Thread.Sleep((int)sleep);
    }

    // Runs one command; returns what to print ("" for nothing).
    public static string Run(string line)
    {
        // A null line counts as empty. The split keeps at most three parts, so the third keeps its
        // spaces: "Obj SetText hello world" gives the argument "hello world".
        var p = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # print nothing.
        if (p.Length == 0 || p[0].StartsWith("#")) return "";
        try
        {
            switch (p[0])
            {
                case "quit":
                    Stopped = true;
                    return "";
                case "show":
                    return Show(p.Length > 1 ? p[1] : null);
                case "wait":
                    if (p.Length < 2) return "error: wait <seconds>";
                    // Seconds become frames at 60 per second, rounded: "wait 0.5" runs 30 frames
                    // and "wait 0.01" runs 1. The invariant culture makes "0.5" parse whatever the
                    // locale. The loop also ends early once the game asks to quit.
                    int frames = (int)Math.Round(double.Parse(p[1], CultureInfo.InvariantCulture) * 60);
                    for (int i = 0; i < frames && !Engine.QuitRequested; i++) Step();
                    return "";
                case "key":
                    if (p.Length < 2) return "error: key <KeyCode>";
                    // The KeyCode name is matched ignoring case. An unknown name throws, and the
                    // catch below turns that into an error line.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true));
                    return "";
                case "offline":   // the device loses (on) or regains (off) its connection
                    // "offline" alone, or with any word but "off", marks the device offline; only
                    // "offline off" clears it.
                    Engine.Offline = p.Length < 2 || p[1] != "off";
                    return "";
            }
            // Any other first word is taken as an object name and needs a handler after it.
            if (p.Length < 2) return "error: unknown command " + p[0];
            return Call(p[0], p[1], p.Length > 2 ? p[2] : null);
        }
        catch (Exception e) { return "error: " + Describe(e); }
    }

    // `<object> <handler> [argument]`: the public method on a component of that active object;
    // `<Component>.<handler>` picks the component where two share a handler's name (Btn_Collect).
    static string Call(string objName, string method, string arg)
    {
        var go = GameObject.Find(objName);
        if (go == null) return "error: no active object " + objName;
        // Handlers are matched by name and parameter count: no argument means none, an argument
        // means exactly one.
        int n = arg == null ? 0 : 1;
        // "Type.Method" is split at the first dot, and only components whose type name equals Type
        // are searched.
        string type = method.Contains('.') ? method.Substring(0, method.IndexOf('.')) : null;
        if (type != null) method = method.Substring(type.Length + 1);
        // Components are tried in order, and the first one with a matching public method is
        // invoked.
        foreach (var c in go.GetComponents<Component>())
        {
            if (type != null && c.GetType().Name != type) continue;
            var m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == n);
            if (m == null) continue;
            // The single argument is converted to the handler's parameter type.
            object[] args = n == 0 ? new object[0] : new[] { Convert(arg, m.GetParameters()[0].ParameterType) };
            object r = m.Invoke(c, args);
            // A void handler prints nothing; anything else prints "= " and the result, e.g. "= 5".
            return m.ReturnType == typeof(void) ? "" : "= " + r;
        }
        return "error: " + objName + " has no public " + method + " taking " + n + " argument" + (n == 1 ? "" : "s");
    }

    static object Convert(string s, Type t)
    {
        var inv = CultureInfo.InvariantCulture;
        if (t == typeof(string)) return s;
        // Only "1" or "true" in any case give true; every other string is false rather than an
        // error.
        if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        if (t == typeof(int)) return int.Parse(s, inv);
        if (t == typeof(float)) return float.Parse(s, inv);
        if (t == typeof(ulong)) return ulong.Parse(s, inv);
        if (t.IsEnum) return Enum.Parse(t, s, true);
        // Any other type goes through ChangeType with the invariant culture and may throw, which
        // Run reports.
        return System.Convert.ChangeType(s, t, inv);
    }

    static string Describe(Exception e)
    {
        while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
        // The location is the first nonblank stack trace line; with no trace nothing is added.
        string at = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
        return e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " (" + at + ")" : "");
    }

    // Every active object, indented by depth, with what a person would see on it.
    public static string Show(string root = null)
    {
        var all = Engine.Objects.ToList();
        // Maps each parent transform to its children in Engine.Objects order, so Walk can recurse
        // without searching.
        var kids = new Dictionary<Transform, List<GameObject>>();
        var roots = new List<GameObject>();
        foreach (var go in all)
        {
            var par = go.transform.parent;
            if (par == null) { roots.Add(go); continue; }
            if (!kids.TryGetValue(par, out var l)) kids[par] = l = new List<GameObject>();
            l.Add(go);
        }
        // With a root name given, only that object's subtree is printed.
        if (root != null)
        {
            var r = GameObject.Find(root);
            if (r == null) return "error: no active object " + root;
            roots = new List<GameObject> { r };
        }
        var sb = new StringBuilder();
        void Walk(GameObject go, int depth)
        {
            // An inactive object is skipped together with all of its children.
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2).Append(go.name).Append(Describe(go)).Append('\n');
            if (kids.TryGetValue(go.transform, out var l)) foreach (var k in l) Walk(k, depth + 1);
        }
        foreach (var r in roots) Walk(r, 0);
        return sb.ToString().TrimEnd('\n');
    }

    static string Describe(GameObject go)
    {
        var inv = CultureInfo.InvariantCulture;
        var s = new StringBuilder();
        var t = go.GetComponent<Text>();
        if (t != null)
        {
            // Newlines in the text are printed as \n, so each object stays on one line.
            s.Append(" \"").Append((t.text ?? "").Replace("\n", "\\n")).Append('"');
            // The color is shown only when it is not white, the color Scenes gives every text.
            if (t.color != Color.white) s.Append(" color=").Append(Col(t.color));
        }
        var img = go.GetComponent<Image>();
        if (img != null)
        {
            if (img.sprite != null) s.Append(" [").Append(Name(img.sprite)).Append(']');
            // Shown when the fill is below 1, or when the image is registered in Filled, so a full
            // bar still prints fill=1.
            if (img.fillAmount < 1f || Scenes.Filled.Contains(img)) s.Append(" fill=").Append(img.fillAmount.ToString("0.###", inv));
        }
        var sr = go.GetComponent<SpriteRenderer>();
        // A SpriteRenderer's color is always printed, white included.
        if (sr != null) s.Append(" color=").Append(Col(sr.color));
        var b = go.GetComponent<Button>();
        if (b != null && !b.interactable) s.Append(" (disabled)");
        var a = go.GetComponent<AudioSource>();
        if (a != null)
        {
            if (a.isPlaying && a.clip != null) s.Append(" playing=").Append(a.clip.name);
            if (a.mute) s.Append(" muted");
        }
        return s.ToString();
    }

    /// <summary>
    /// Falls back from the sprite name to its texture size, e.g. "image 64x32", then to just
    /// "image".
    /// </summary>
    static string Name(Sprite sp) =>
        !string.IsNullOrEmpty(sp.name) ? sp.name : sp.texture != null ? "image " + sp.texture.width + "x" + sp.texture.height : "image";

    /// <summary>
    /// Up to two decimals per channel, e.g. (1,0.5,0,1).
    /// </summary>
    static string Col(Color c) =>
        string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##},{2:0.##},{3:0.##})", c.r, c.g, c.b, c.a);
}
