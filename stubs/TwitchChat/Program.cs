// The Twitch chat stand-in as a program: each line read from standard input,
// "CHANNEL USER MESSAGE…", is sent as a chat message from USER in CHANNEL.
using System;
using System.Globalization;
using TwitchChatStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        int port = 6667;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--port") port = int.Parse(args[++i], CultureInfo.InvariantCulture);
        using var server = new ChatServer(port);
        Console.WriteLine($"chat listening on port {port}");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Split(' ', 3);
            if (parts.Length == 3) server.Say(parts[0].TrimStart('#'), parts[1], parts[2]);
        }
        return 0;
    }
}
