using System;
using System.IO;
using Player;
using Xunit;

// The engine is one per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A player on a fresh data folder (or a given one, for a new start), with the server stand-in in-process.</summary>
static class TestHost
{
    public static string NewDataDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static PlayerHost Start(string dataDir = null, Action<PlayerOptions> set = null, string scene = "Policy")
    {
        var options = new PlayerOptions { DataDir = dataDir ?? NewDataDir(), FirstScene = scene };
        set?.Invoke(options);
        return PlayerHost.Start(options);
    }

    /// <summary>A player that starts at the Login scene (the policy accepted), run until the main scene or the time is up.</summary>
    public static PlayerHost AtLogin(string dataDir = null, Action<PlayerOptions> set = null)
    {
        var host = Start(dataDir, set, "Login");
        UntilScene("main");
        return host;
    }

    public static bool UntilScene(string scene, float seconds = 20)
    {
        return UnityEngine.Engine.RunUntil(() => UnityEngine.Engine.ActiveScene == scene, seconds);
    }
}
