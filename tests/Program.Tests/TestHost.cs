using System;
using System.IO;
using Player;
using UnityEngine.UI;
using Xunit;

// The engine is one per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A player on a fresh data folder (or a given one, for a new start), with the server stand-in in-process.</summary>
static class TestHost
{
    public static string NewDataDir()
    {
        // Each call gets its own folder under the temp path, so a test starts with no saved data.
        // Nothing here deletes the folder afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// With no dataDir a fresh folder is made. Passing an earlier folder starts again on that
    /// test's saved data. `set` runs after the defaults, so it can override DataDir and FirstScene.
    /// </summary>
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

    /// <summary>From the main screen: the catalogue's track-type tractors, the type (1 = D6T, 2 = D8T), the section toggles
    /// of the download page, the serial number, Download; runs until the download ends and the machine page has opened,
    /// or the time is up. True when the loading bar reached 100 %.</summary>
    public static bool Download(PlayerHost host, int type, string serial, params int[] toggles)
    {
        host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
        host.Run("click \"MachinesManagerModule.FamliesGrid/0(Clone)#1\"");
        host.Run("click \"MachinesManagerModule.MachinesTypesGrid/0(Clone)#" + type + "\"");
        foreach (int t in toggles)
        {
            host.Run("toggle \"Toggle (" + t + ")\" on");
            host.Run("call MachinesManagerModule.CheckInfoTypesSelection @\"Toggle (" + t + ")\"");
        }
        host.Run("type SN " + serial);
        host.Run("call MachinesManagerModule.UpdateSN @SN");
        host.Run("call MachinesManagerModule.Download");
        bool full = false;
        var bar = host.Find("MachinesUIModule.LoadingText").GetComponent<Text>();
        // `|=` keeps the 100 % once seen, even if the text changes before the loading page hides.
        // The left operand runs on every tick, because `&&` only short-circuits the right one. The
        // wait is capped at 60 seconds.
        UnityEngine.Engine.RunUntil(() => (full |= bar.text == "100%") && !host.Find("MachinesManagerModule.loadingPage").activeSelf, 60);
        host.Wait(10); // the machine page opens
        return full;
    }

    /// <summary>
    /// Returns false when the time runs out instead of throwing, so callers assert the result.
    /// </summary>
    public static bool UntilScene(string scene, float seconds = 20)
    {
        return UnityEngine.Engine.RunUntil(() => UnityEngine.Engine.ActiveScene == scene, seconds);
    }
}
