// Stand-in for a game executable with BepInEx installed: builds the game's starting world through
// that game's stand-in, loads the plug-ins through the Chainloader and runs the frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using BepInEx.Bootstrap;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal static class Program
{
    private const float FrameLength = 0.05f;

    private static int Main(string[] args)
    {
        string game = null;
        string process = null;
        float seconds = 10f;
        var plugins = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--process": process = args[++i]; break;
                case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                default:
                    if (game == null) game = args[i];
                    else plugins.Add(args[i]);
                    break;
            }
        }
        if (game != "subnautica" && game != "park")
        {
            Console.Error.WriteLine("usage: GameHost subnautica|park [--process NAME] [--seconds N] PLUGIN.dll...");
            return 2;
        }
        Chainloader.ProcessName = process ?? (game == "subnautica" ? "Subnautica" : "Park");
        Debug.Log($"Starting {game} as process {Chainloader.ProcessName}");
        if (game == "subnautica") SubnauticaWorld.Create();
        else ParkWorld.Create();
        Chainloader.LoadPlugins(plugins);
        if (game == "subnautica") SubnauticaWorld.Load();
        // Frames follow the wall clock, as a running game's do.
        var clock = Stopwatch.StartNew();
        while (Time.time < seconds)
        {
            Engine.Frame(FrameLength);
            var ahead = Time.time - (float)clock.Elapsed.TotalSeconds;
            if (ahead > 0f) Thread.Sleep((int)(ahead * 1000f));
        }
        Debug.Log($"Stopped after {Time.time:F1} seconds");
        return 0;
    }
}
