// The host's part that the Unity player's executable would be: reads the options, starts the host (PlayerHost), then
// runs the user's commands, one a line from standard input, until Application.Quit or the end of the input.
//   dotnet run --project stubs/Player -- [--data DIR] [--server URL] [--offline] [--version V]
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Player
{
    static class PlayerMain
    {
        static int Main(string[] args)
        {
            var options = new PlayerOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data" when value != null: options.DataDir = value; i++; break;
                    case "--server" when value != null: options.ServerUrl = value; i++; break;
                    case "--version" when value != null: options.Version = value; i++; break;
                    case "--offline": options.Offline = true; break;
                    default:
                        Console.Error.WriteLine("usage: Player [--data DIR] [--server URL] [--offline] [--version V]");
                        return 2;
                }
            }

            using (var host = PlayerHost.Start(options))
            {
                Console.Error.WriteLine("player: data " + host.DataDir + ", server " + host.ServerUrl + ". Commands: " + PlayerHost.Help);
                Console.Write(host.TakeOutput());
                // a user at a terminal sees the program run between commands; piped commands run one after another
                var lines = new BlockingCollection<string>();
                new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
                bool live = !Console.IsInputRedirected;
                while (!host.QuitRequested)
                {
                    if (lines.TryTake(out string line, live ? 50 : Timeout.Infinite)) Console.Write(host.Run(line));
                    else if (lines.IsCompleted) break;
                    else if (live) { host.Frames(1); Console.Write(host.TakeOutput()); }
                }
                Console.Write(host.TakeOutput());
            }
            return 0;
        }
    }
}
