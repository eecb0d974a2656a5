// The host's part that the Unity player would be: it sets the application's settings, starts the server stand-in,
// builds each scene from its list when the engine loads it, and runs the user's commands (Commands.cs) between frames.
// The tests use it as a library; Program.cs is a thin loop over it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;

namespace Player
{
    public sealed class PlayerOptions
    {
        /// <summary>Application.persistentDataPath; default .player-data/ in the current folder.</summary>
        public string DataDir;
        /// <summary>Base URL of the services; null = start the server stand-in in this process on a free port.</summary>
        public string ServerUrl;
        /// <summary>Application.internetReachability is NotReachable.</summary>
        public bool Offline;
        /// <summary>Application.version.</summary>
        public string Version = "1.0";
        /// <summary>The first scene.</summary>
        public string FirstScene = "Policy";
        // settings of the in-process server stand-in (null = as in its data)
        public string SignInUser;
        public string ServerAppVersion;
        public bool? StopApp;
    }

    public sealed partial class PlayerHost : IDisposable
    {
        /// <summary>The in-process server stand-in (null when --server names one).</summary>
        public StandInServer Server { get; private set; }
        public string ServerUrl { get; private set; }
        public string DataDir { get; private set; }
        public PlayerOptions Options { get; private set; }
        /// <summary>The repository's root folder (src/, stubs/).</summary>
        public static string RepoRoot { get { return repoRoot ?? (repoRoot = FindRepoRoot()); } }
        static string repoRoot;

        readonly StringBuilder output = new StringBuilder();
        /// <summary>Frames run after each command, so that its effects show.</summary>
        public int FramesAfterCommand = 5;

        PlayerHost() { }

        public static PlayerHost Start(PlayerOptions options)
        {
            var h = new PlayerHost { Options = options ?? new PlayerOptions() };
            var o = h.Options;
            ProjectStatics.Reset();
            Engine.Reset();
            Engine.PendingPick = null;
            Debug.LastException = null;

            h.DataDir = Path.GetFullPath(o.DataDir ?? ".player-data");
            Directory.CreateDirectory(h.DataDir);
            if (o.ServerUrl == null)
            {
                h.Server = StandInServer.Start(null, Path.Combine(h.DataDir, "server-state"), 0);
                if (o.SignInUser != null) h.Server.SignInUser = o.SignInUser;
                h.Server.AppVersion = o.ServerAppVersion;
                h.Server.StopApp = o.StopApp;
                h.ServerUrl = h.Server.Url;
            }
            else h.ServerUrl = o.ServerUrl.TrimEnd('/');

            Application.persistentDataPath = h.DataDir;
            Application.streamingAssetsPath = Path.Combine(RepoRoot, "src", "StreamingAssets");
            Application.version = o.Version ?? "1.0";
            Application.internetReachability = o.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
            h.SetDomains();

            Engine.Report = h.Emit;
            Engine.BuildScene = h.BuildScene;
            Engine.StartScene(o.FirstScene ?? "Policy");
            h.Frames(h.FramesAfterCommand);
            return h;
        }

        /// <summary>No fixed address of the code is called: every domain is the server's URL.</summary>
        void SetDomains()
        {
            Login.LoginDomain = ServerUrl;
            APIDomains.BackEndDomain = ServerUrl;
            APIDomains.CDSDomain = ServerUrl;
            APIDomains.SISFilesDomain = ServerUrl;
            APIDomains.SISAPIsDomain = ServerUrl;
            APIDomains.DevcatcomDomain = ServerUrl;
            TelepathyLabManager.DSNDomain = ServerUrl;
        }

        void BuildScene(string name)
        {
            var scene = Scenes.All.FirstOrDefault(s => s.Name == name);
            if (scene == null) { Emit("error: no scene " + name); return; }
            SetDomains();
            SceneBuilder.Build(scene, Path.Combine(RepoRoot, "src", "Assets", "Data"));
        }

        /// <summary>Something the user is told (command results, reports of the stand-ins).</summary>
        public void Emit(string line) { lock (output) output.AppendLine(line); }

        /// <summary>What was told since the last call.</summary>
        public string TakeOutput()
        {
            lock (output) { var s = output.ToString(); output.Clear(); return s; }
        }

        public bool QuitRequested { get { return Engine.QuitRequested; } }

        /// <summary>Runs n frames (fewer if the program quits).</summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
        }

        /// <summary>An object by name, path ("A/B/C" or its end "B/C"), "Component.field" or "name#N" (the N-th such); active ones first.</summary>
        public GameObject Find(string nameOrPath) { return Objects.Find(nameOrPath); }

        /// <summary>The first live component of a type (on an active object if there is one).</summary>
        public T Get<T>() where T : Component { return Objects.All().OrderBy(g => g.activeInHierarchy ? 0 : 1).SelectMany(g => g.GetComponents<T>()).FirstOrDefault(); }

        public void Dispose()
        {
            Engine.BuildScene = null;
            Engine.Report = s => Console.WriteLine(s);
            Engine.Reset();
            Server?.Stop();
            Server = null;
        }

        static string FindRepoRoot()
        {
            foreach (var start in new[] { Path.GetDirectoryName(typeof(PlayerHost).Assembly.Location), Directory.GetCurrentDirectory() })
                for (var d = start; d != null; d = Path.GetDirectoryName(d))
                    if (File.Exists(Path.Combine(d, "src", "Program.csproj"))) return d;
            return Directory.GetCurrentDirectory();
        }
    }

    /// <summary>
    /// The project's static fields as a new start of the app finds them, so that hosts can run one after another in one
    /// process (the tests): the values seen at the first start are kept and given back at each later start.
    /// </summary>
    static class ProjectStatics
    {
        static List<(FieldInfo field, object value)> first;

        public static void Reset()
        {
            if (first == null)
            {
                first = new List<(FieldInfo, object)>();
                foreach (var t in Types.ProjectAssembly.GetTypes().Where(t => !t.ContainsGenericParameters && !t.Name.Contains('<')))
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.Name.Contains('<'))
                            try { first.Add((f, Copy(f.GetValue(null)))); } catch (Exception) { }
                return;
            }
            foreach (var (f, value) in first)
                try
                {
                    if (!f.IsInitOnly) f.SetValue(null, Copy(value));
                    else if (f.GetValue(null) is System.Collections.IList list && value is System.Collections.IList items && !list.IsFixedSize)
                    { list.Clear(); foreach (var i in items) list.Add(i); }
                }
                catch (Exception) { }
        }

        /// <summary>A fresh value like the given one: the same for immutable values, a copy of a list or array, else a new instance.</summary>
        static object Copy(object value)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Array a) return a.Clone();
            if (value is System.Collections.IList list)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (var i in list) copy.Add(i);
                return copy;
            }
            return Types.New(value.GetType()) ?? value;
        }
    }
}
