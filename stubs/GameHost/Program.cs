// Stand-in for a game executable with BepInEx installed: builds the game's starting world through
// that game's stand-in, loads the plug-ins through the Chainloader and runs the frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Bootstrap;
using UnityEngine;

internal static class Program
{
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
    Chainloader.LoadPlugins(plugins);
        Engine.Run(seconds);
        Debug.Log($"Stopped after {Time.time:F1} seconds");
        return 0;
    }
}
