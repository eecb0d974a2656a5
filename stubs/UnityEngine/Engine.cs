// Stand-in for the Unity engine: the engine's own loop, which a host (the player, the tests) drives one frame at a
// time. It keeps the live objects, runs Start/Update and coroutines, applies Destroy and scene loads at the end of a
// frame, and hands each scene to the host to build (scenes are not in the repository).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static string pendingScene;
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> BuildScene;
        /// <summary>What the engine reports to the user (URLs opened, quit, intents...); set by the host.</summary>
        public static Action<string> Report = s => Console.WriteLine(s);
        public static float FrameStep = 0.05f;
        public static string ActiveScene = "";
        public static bool QuitRequested;
        public static int FrameCount;
        /// <summary>Number of web requests in flight (WWW and the like), so the host can wait for them.</summary>
        public static int RequestsInFlight;
        /// <summary>A request's start: what RequestEnded takes, so a request of an engine since reset does not count.</summary>
        public static int RequestStarted() { Interlocked.Increment(ref RequestsInFlight); return generation; }
        public static void RequestEnded(int startedIn) { if (startedIn == generation) Interlocked.Decrement(ref RequestsInFlight); }
        static int generation;
        /// <summary>An open file, camera or gallery picker (set by the stand-in that opens it): the host answers with a path, or null to cancel.</summary>
        public static (string prompt, Action<string> answer)? PendingPick;

        public static void Reset()
        {
            foreach (var g in objects.ToList()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); pendingDestroy.Clear(); running.Clear(); posted.Clear();
            pendingScene = null; ActiveScene = ""; QuitRequested = false; FrameCount = 0; Time.time = 0;
            generation++; RequestsInFlight = 0;
        }

        public static void LoadScene(string name) { pendingScene = name; }

        /// <summary>Runs an action on the engine's thread at the start of the next frame (plug-ins' callbacks).</summary>
        public static void Post(Action action) { posted.Enqueue(action); }

        /// <summary>Loads a scene at once (the host's first scene).</summary>
        public static void StartScene(string name) { pendingScene = name; ApplySceneLoad(); }

        /// <summary>One frame: Start, Update, coroutines, then the end-of-frame work.</summary>
        public static void Frame()
        {
            // as Unity's own context: an await in a script resumes on the engine's thread, in a later frame (the host's
            // own context comes back after the frame)
            var hostContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try { RunFrame(); } finally { SynchronizationContext.SetSynchronizationContext(hostContext); }
        }

        static readonly MainThreadContext mainThread = new MainThreadContext();

        static void RunFrame()
        {
            FrameCount++;
            Time.deltaTime = FrameStep;
            Time.time += FrameStep;
            while (posted.TryDequeue(out var action))
                try { action(); } catch (Exception ex) { Debug.LogException(ex); }
            foreach (var b in Behaviours().ToList())
                if (!b.started && Alive(b)) { b.started = true; Call(b, "Start"); }
            // Only Start and Update are called on behaviours in a frame. Unlike Unity, nothing in
            // this loop calls LateUpdate or FixedUpdate, so a script's work in those methods does
            // not run from here.
            foreach (var b in Behaviours().ToList())
                if (b.started && Alive(b)) Call(b, "Update");
            foreach (var c in running.ToList())
                if (!c.done && c.Ready()) c.Step();
            running.RemoveAll(c => c.done);
            foreach (var d in pendingDestroy.Where(p => p.at <= Time.time).ToList()) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            objects.RemoveAll(g => g.destroyed);
            if (pendingScene != null) ApplySceneLoad();
            Input.EndFrame();
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) { Engine.Post(() => callback(state)); }
        }

        /// <summary>Runs frames until the condition holds or that much game time has passed, not counting the frames
        /// that wait for a web request (for hosts and tests; a minute of wall time at most).</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (seconds > 0 && !QuitRequested && clock.Elapsed.TotalSeconds < 60)
            {
                if (condition()) return true;
                bool waiting = RequestsInFlight > 0;
                Frame();
                if (waiting) Thread.Sleep(1); else seconds -= FrameStep;
            }
            return condition();
        }

        static void ApplySceneLoad()
        {
            var name = pendingScene;
            pendingScene = null;
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.destroyed).ToList()) DestroyNow(g);
            objects.RemoveAll(g => g.destroyed);
            ActiveScene = name;
            Report?.Invoke("scene loaded: " + name);
            BuildScene?.Invoke(name);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>());
        }
        static bool Alive(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        internal static IEnumerable<T> LiveObjects<T>(bool activeOnly)
        {
            foreach (var g in objects.ToList())
            {
                if (g.destroyed || activeOnly && !g.activeInHierarchy) continue;
                if (g is T go) yield return go;
                foreach (var c in g.components.OfType<T>()) yield return c;
            }
        }

        internal static bool AddsWhenAbsent(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && typeof(Component).IsAssignableFrom(t) && t.Assembly.GetName().Name != "Program";
        }

        /// <summary>The parts made on the spot under this object are active (a page's content, not a list's templates).</summary>
        public static void HoldsContent(GameObject go) { go.lazyChild = true; }

        internal static Transform MakeChild(Transform parent, string name)
        {
            var go = new GameObject(name, parent.gameObject.lazyChild) { lazyChild = true, layer = parent.gameObject.layer };
            go.transform.SetParent(parent);
            return go.transform;
        }

        // ---- lifecycle ----
        internal static void Call(MonoBehaviour b, string method)
        {
            var m = b.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m == null) return;
            var result = Invoke(b, m, new object[0]);
            if (result is IEnumerator e) b.StartCoroutine(e);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour b) || b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var t in go.transform.SelfAndDescendants().ToList())
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive) { if (!b.awoken) Awaken(b); else if (b.enabled) Call(b, "OnEnable"); }
                    else
                    {
                        if (b.awoken && b.enabled) Call(b, "OnDisable");
                        foreach (var c in b.coroutines) c.stopped = true;
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float at) { pendingDestroy.Add((obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            // A Transform handed to this method falls through to the last branch and is just
            // marked destroyed, whereas Unity refuses to destroy a Transform and logs an error.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                foreach (var t in go.transform.SelfAndDescendants().ToList())
                    foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c, t.gameObject.activeInHierarchy);
                foreach (var t in go.transform.SelfAndDescendants().ToList()) t.gameObject.destroyed = true;
            }
            else if (obj is Component c && !(c is Transform)) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b)
            {
                if (active && b.awoken && b.enabled) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                foreach (var r in b.coroutines) r.stopped = true;
            }
            c.destroyed = true;
        }

        // ---- Instantiate: a deep copy of the hierarchy ----
        internal static Object Copy(Object original, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                var go = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var copy = CopyTree(go, map);
                foreach (var pair in map) if (pair.Value is Component) FixReferences(pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent);
                copy.name = go.name + "(Clone)";
                if (copy.activeInHierarchy)
                    foreach (var t in copy.transform.SelfAndDescendants().ToList())
                        if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.components.ToList()) Awaken(c);
                return map[original];
            }
            return original.CloneShallow();
        }

        static GameObject CopyTree(GameObject go, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name, go.activeSelf) { tag = go.tag, layer = go.layer, lazyChild = go.lazyChild };
            map[go] = copy;
            var rt = (RectTransform)copy.transform;
            var src = (RectTransform)go.transform;
            rt.localPosition = src.localPosition; rt.localRotation = src.localRotation; rt.localScale = src.localScale;
            rt.sizeDelta = src.sizeDelta; rt.anchoredPosition = src.anchoredPosition; rt.anchorMin = src.anchorMin; rt.anchorMax = src.anchorMax; rt.pivot = src.pivot;
            map[go.transform] = copy.transform;
            foreach (var c in go.components.Skip(1).Where(c => !c.destroyed))
            {
                var cc = (Component)c.CloneShallow();
                cc.gameObject = copy;
                if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; mb.coroutines = new List<Coroutine>(); }
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in go.transform.children.Where(t => !t.destroyed).ToList()) CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void FixReferences(Object copy, Dictionary<Object, Object> map)
        {
            for (var type = copy.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(copy);
                    if (value is Object o) { if (map.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped); }
                    else if (value is Events.UnityEventBase ev) f.SetValue(copy, ev.Fresh());
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var fresh = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) fresh.Add(item is Object io && map.TryGetValue(io, out var m) ? m : item);
                        f.SetValue(copy, fresh);
                    }
                    else if (value is Object[] arr)
                    {
                        var fresh = (Object[])arr.Clone();
                        for (int i = 0; i < fresh.Length; i++) if (fresh[i] != null && map.TryGetValue(fresh[i], out var m)) fresh[i] = m;
                        f.SetValue(copy, fresh);
                    }
                }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            running.Add(c);
            c.Step();
            return c;
        }

        internal static IEnumerator Delayed(MonoBehaviour b, string method, float time)
        {
            yield return new WaitForSeconds(time);
            Call(b, method);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        float resumeAt;
        internal bool stopped, finished;
        internal readonly string method;
        internal bool done { get { return stopped || finished || owner.destroyed; } }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            method = routine.GetType().Name.Split('>')[0].TrimStart('<');
        }

        internal bool Runs(IEnumerator routine) { return stack.Contains(routine); }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case IWaitable w: return w.Done;
                default: return true;
            }
        }

        internal void Step()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); finished = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { finished = true; return; }
                    continue;
                }
                waitingFor = top.Current;
                // a nested routine starts at once; a WWW or other CustomYieldInstruction is checked from the next frame on
                if (waitingFor is IEnumerator nested && !(waitingFor is CustomYieldInstruction)) { stack.Push(nested); waitingFor = null; continue; }
                if (waitingFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    /// <summary>A yield value that a coroutine waits on until it is done (web requests).</summary>
    public interface IWaitable { bool Done { get; } }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    /// <summary>
    /// Neither of these yield values has a case in Coroutine.Ready, so the coroutine resumes in the
    /// next frame's coroutine pass, after that frame's Update. In Unity, WaitForEndOfFrame resumes
    /// at the end of the same frame and WaitForFixedUpdate after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unless a subclass overrides it, this is always true, so a coroutine that yields the
        /// operation continues in the next frame's pass. In Unity, an operation such as a scene
        /// load stays unfinished until its work completes.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public static partial class Time
    {
        /// <summary>
        /// Both advance by Engine.FrameStep each frame, 0.05 s by default, so 20 frames make one
        /// second of game time however much wall time passes. Unity measures the real time between
        /// frames instead.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        /// <summary>
        /// The build index is turned into a scene name, so index 2 loads the scene named "2"
        /// through the host's BuildScene, not the scene at that position in Unity's build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex.ToString()); }
        /// <summary>
        /// The returned operation is already done, though the scene itself is applied only at the
        /// end of the current frame. Unity's operation reports isDone false until the load has
        /// finished.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { Engine.LoadScene(sceneName); return new AsyncOperation(); }
    }
}
