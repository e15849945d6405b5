// The start: points the game at the server stand-in, loads scene 0, runs the frames and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine.SceneManagement;

public static class Program
{
    // player [server-url] [data-folder]; or env SLOT_SERVER, SLOT_DATA. SLOT_LOG=1 keeps Debug.Log on.
    public static int Main(string[] args)
    {
        string server = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SLOT_SERVER") ?? "http://127.0.0.1:8080";
        string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SLOT_DATA") ?? "./data";
        Commands.Boot(server, data);
        SceneManager.LoadScene(0);

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string l;
            while ((l = Console.In.ReadLine()) != null) lines.Add(l);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        while (!Commands.Stopped && !UnityEngine.Engine.QuitRequested)
        {
            if (lines.TryTake(out var line))
            {
                string r = Commands.Run(line);
                if (r.Length > 0) Console.WriteLine(r);
            }
            else if (lines.IsCompleted) break;
            Commands.Step();
        }
        if (UnityEngine.Engine.QuitRequested) Console.WriteLine("(the game quit)");
        Console.Out.Flush();
        return 0;
    }
}
