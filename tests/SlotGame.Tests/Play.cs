// Test helper: starts the game as the player does (Commands.Boot, the player's scenes, typed commands)
// against the server stand-in on a free loopback port, and reads what a person would see.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    static GameServer.Server server;

    public static GameServer.Server Server
    {
        get
        {
            if (server == null)
            {
                server = new GameServer.Server(0, Path.Combine(AppContext.BaseDirectory, "res"));
                server.Start();
            }
            return server;
        }
    }

    public static string NewData() { return Directory.CreateTempSubdirectory("slot").FullName; }

    // A new start of the game from scene 0; the same data folder keeps the saved prefs.
    public static void Start(string data = null)
    {
        Commands.FrameMs = 0;
        Server.ClockOffset = TimeSpan.Zero;
        Server.Maintenance = false;
        Commands.Boot(Server.Url, data ?? NewData());
        SceneManager.LoadScene(0);
    }

    // A new guest, signed in and in the lobby with the daily bonus panel up.
    public static void Lobby(string data = null)
    {
        Start(data);
        Until(() => Active("GuestPanel"));
        Do("Managers Btn_GuestLogin");
        Until(() => Engine.LoadedScene == 1 && Active("DailyBonusPanel"));
    }

    // A new guest in the slot stage, the daily bonus collected on the way.
    public static void Stage()
    {
        Lobby();
        Do("Managers DailyBonus.Btn_Collect");
        Wait(3);
        Do("Managers LoadScene 2");
        Until(() => Engine.LoadedScene == 2 && Active("SpinBtn"));
        Wait(0.1f);
    }

    // One typed command; a script error fails the test.
    public static string Do(string line)
    {
        string r = Commands.Run(line);
        Assert.False(r.StartsWith("error"), line + ": " + r);
        NoErrors();
        return r;
    }

    // A command that must come back: one that hangs fails the test instead of stopping the run.
    public static void Returns(string line)
    {
        Assert.True(System.Threading.Tasks.Task.Run(() => Do(line)).Wait(10000), line + " never returned");
    }

    public static void Wait(float seconds) { Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

    // Runs frames until cond holds; a server answer takes real time, so frames are paced a little.
    public static void Until(Func<bool> cond, double seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!cond())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
            Commands.Step();
            NoErrors();
            Thread.Sleep(1);
        }
    }

    static void NoErrors()
    {
        if (Engine.Errors.Count > 0) throw new Exception("script error", Engine.Errors[0]);
    }

    // An object by its name or the end of its path ("Top/CoinsTxt"), active or not.
    public static GameObject Find(string path)
    {
        return Engine.Objects.FirstOrDefault(o => ("/" + PathOf(o)).EndsWith("/" + path));
    }

    static string PathOf(GameObject o)
    {
        return o.transform.parent == null ? o.name : PathOf(o.transform.parent.gameObject) + "/" + o.name;
    }

    public static bool Active(string path)
    {
        GameObject o = Find(path);
        return o != null && o.activeInHierarchy;
    }

    public static string Text(string path) { return Find(path).GetComponent<Text>().text; }

    public static Image Image(string path) { return Find(path).GetComponent<Image>(); }

    public static T Get<T>() where T : Component { return GameObject.Find("Managers").GetComponent<T>(); }

    public static Slot Slot { get { return GameObject.Find("Slot").GetComponent<Slot>(); } }

    public static GameServer.UserState User { get { return Server.FindUser(GlobalManager.userNo); } }
}
