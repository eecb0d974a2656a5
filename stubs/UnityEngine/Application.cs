// Stand-in for the Unity engine: Application. The host sets the settings (plain settable statics) before the first
// scene; the platform is a desktop one, so Paths.Platform comes out "win". OpenURL and Quit are reported to the host.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath = Path.GetFullPath(".player-data");
        public static string streamingAssetsPath = Path.GetFullPath("StreamingAssets");
        public static string version = "1.0";
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static bool isEditor;
        public static bool runInBackground;

        public static string loadedLevelName { get { return Engine.ActiveScene; } }
        public static void LoadLevel(string name) { Engine.LoadScene(name); }
        public static void OpenURL(string url) { Engine.Report?.Invoke("openurl: " + url); }
        public static void Quit() { Engine.QuitRequested = true; Engine.Report?.Invoke("quit"); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
}
