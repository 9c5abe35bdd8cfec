// The Crowd Control app stand-in as a program: waits for the game, sends each code given on the
// command line from the given viewer, and prints the responses.
using System;
using System.Collections.Generic;
using System.Globalization;
using CrowdControlAppStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        int port = 51337;
        string viewer = "Viewer";
        string target = null;
        float wait = 30f;
        var codes = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--viewer": viewer = args[++i]; break;
                case "--target": target = args[++i]; break;
                case "--wait": wait = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                default: codes.Add(args[i]); break;
            }
        }
        using var app = new CrowdControlApp(port);
        Console.WriteLine($"listening on port {port}");
        if (!app.WaitForGame(TimeSpan.FromSeconds(wait)))
        {
            Console.WriteLine("the game did not connect");
            return 1;
        }
        foreach (var code in codes)
        {
            var id = app.Send(code, viewer, target);
            // A timed effect answers twice: when it starts and when it has finished.
            while (app.Responses.TryTake(out var response, TimeSpan.FromSeconds(wait)))
            {
                if (response.id != id) continue;
                if (response.status != ConnectorLib.JSON.EffectStatus.Success || response.timeRemaining <= 0) break;
            }
        }
        return 0;
    }
}
