// Runs the replacement of the app's six web services alone, on 127.0.0.1:
//   dotnet run --project stubs/Server -- [--port 5080] [--data DIR] [--state DIR] [--user NAME]
//                                       [--app-version V] [--stop-app]
using System;
using System.Threading;

namespace StandIn
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            int port = 5080;
            string data = null, state = null, user = null, version = null;
            bool stopApp = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--data": data = value; i++; break;
                    case "--state": state = value; i++; break;
                    case "--user": user = value; i++; break;
                    case "--app-version": version = value; i++; break;
                    case "--stop-app": stopApp = true; break;
                    default:
                        Console.Error.WriteLine("usage: Server [--port N] [--data DIR] [--state DIR] [--user NAME] [--app-version V] [--stop-app]");
                        return 2;
                }
            }

            StandInServer server = StandInServer.Start(data, state, port);
            if (user != null) server.SignInUser = user;
            server.AppVersion = version;
            if (stopApp) server.StopApp = true;
            server.Log = Console.Out;
            Console.WriteLine("Server stand-in on " + server.Url + " (data " + server.DataDir + ", state " + server.StateDir
                + ", signs in " + server.SignInUser + "). Ctrl+C stops it.");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
