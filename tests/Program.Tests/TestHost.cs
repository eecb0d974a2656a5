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

    public static PlayerHost Start(string dataDir = null, Action<PlayerOptions> set = null)
    {
        var options = new PlayerOptions { DataDir = dataDir ?? NewDataDir() };
        set?.Invoke(options);
        return PlayerHost.Start(options);
    }
}
