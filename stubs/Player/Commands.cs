// The host's part that Unity's input and screen would be: the user's commands, one a line (show, click, call, type,
// toggle, choose, key, drag, pick, wait), applied between frames, and what the screen shows, printed as lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace Player
{
    public sealed partial class PlayerHost
    {
        public const string Help =
            "show [-a] [object] | click <object> | call <Component>.<Method> [args: number, true/false, text, @object] | " +
            "type <object> <text> | toggle <object> on|off | choose <object> <index> | key <KeyCode> | drag <object> <dx> <dy> | " +
            "pick <path> | pick cancel | wait [seconds] | help";

        /// <summary>Runs one command line, then a few frames; returns what the user is told meanwhile (and since the last call).</summary>
        public string Run(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            if (line.Length > 0 && !line.StartsWith("#"))
            {
                int sp = line.IndexOf(' ');
                string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                try { Execute(cmd, rest); }
                catch (CommandError e) { Emit("error: " + e.Message); }
                if (cmd != "show" && cmd != "help" && cmd != "wait") Frames(FramesAfterCommand);
            }
            return TakeOutput();
        }

        sealed class CommandError : Exception { public CommandError(string m) : base(m) { } }

        void Execute(string cmd, string rest)
        {
            var args = Split(rest);
            switch (cmd)
            {
                case "show":
                    bool all = args.Remove("-a");
                    Show(args.Count > 0 ? Need(args[0]) : null, all);
                    break;
                case "click": Click(Need(Arg(args, 0, "click <object>"))); break;
                case "call": Call(Arg(args, 0, "call <Component>.<Method> [args]"), args.Skip(1).ToList()); break;
                case "type":
                    {
                        var name = Arg(args, 0, "type <object> <text>");
                        var text = rest.Substring(rest.IndexOf(' ') < 0 ? rest.Length : rest.IndexOf(' ') + 1);
                        if (rest.StartsWith("\"")) text = rest.Substring(rest.IndexOf('"', 1) + 1);
                        TypeText(name, Unquote(text.Trim()));
                        break;
                    }
                case "toggle":
                    {
                        var go = Widget(Arg(args, 0, "toggle <object> on|off"), typeof(Toggle));
                        var on = Arg(args, 1, "toggle <object> on|off");
                        if (on != "on" && on != "off" && on != "true" && on != "false") throw new CommandError("toggle <object> on|off");
                        Guard(() => Usable(go, go.GetComponents<Toggle>().FirstOrDefault(), "toggle").isOn = on == "on" || on == "true");
                        break;
                    }
                case "choose":
                    {
                        var go = Widget(Arg(args, 0, "choose <object> <index>"), typeof(Dropdown));
                        var d = Usable(go, go.GetComponents<Dropdown>().FirstOrDefault(), "dropdown");
                        if (!int.TryParse(Arg(args, 1, "choose <object> <index>"), out int index) || index < 0 || d.options.Count > 0 && index >= d.options.Count)
                            throw new CommandError("choose " + go.name + ": index 0.." + (d.options.Count - 1));
                        Guard(() => { d.value = index; d.Hide(); });
                        break;
                    }
                case "key": Key(Arg(args, 0, "key <KeyCode>")); break;
                case "drag":
                    {
                        var go = Need(Arg(args, 0, "drag <object> <dx> <dy>"));
                        Drag(go, Number(Arg(args, 1, "drag <object> <dx> <dy>")), Number(Arg(args, 2, "drag <object> <dx> <dy>")));
                        break;
                    }
                case "pick": Pick(rest); break;
                case "wait": Wait(args.Count > 0 ? Number(args[0]) : 5f); break;
                case "help": Emit(Help); break;
                default: throw new CommandError("unknown command " + cmd + " (" + Help + ")");
            }
        }

        static string Arg(List<string> args, int i, string usage)
        {
            if (args.Count <= i) throw new CommandError("usage: " + usage);
            return args[i];
        }

        static float Number(string s)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) throw new CommandError("not a number: " + s);
            return f;
        }

        GameObject Need(string name)
        {
            return Find(name) ?? throw new CommandError("no object " + name);
        }

        /// <summary>A widget by name; a simple name that the scene lacks is made at its root, as the scene's own widget would be.</summary>
        GameObject Widget(string name, System.Type type)
        {
            var go = Find(name);
            if (go != null) return go;
            if (name.Contains('/') || name.Contains('#')) throw new CommandError("no object " + name);
            go = new GameObject(name) { layer = SceneBuilder.UILayer };
            if (type != null && type != typeof(GameObject)) go.AddComponent(type);
            Emit("made " + name + (type != null && type != typeof(GameObject) ? " (" + type.Name + ")" : ""));
            return go;
        }

        static T Usable<T>(GameObject go, T widget, string what) where T : Selectable
        {
            if (widget == null) throw new CommandError(go.name + " has no " + what);
            if (!go.activeInHierarchy) throw new CommandError(go.name + " is not shown");
            // Unity's Selectable.IsInteractable also turns false when a parent CanvasGroup blocks
            // interaction, and then neither clicks nor typing reach the widget. This check reads
            // only the widget's own interactable flag.
            if (!widget.interactable) throw new CommandError(go.name + " is not interactable");
            return widget;
        }

        /// <summary>Runs a handler as the engine runs a script's code: an exception is logged and told, not thrown.</summary>
        void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                if (e is CommandError) throw e;
                Debug.LogException(e);
                Emit("exception: " + e.GetType().Name + ": " + e.Message);
            }
        }

        void Click(GameObject go)
        {
            var b = Usable(go, go.GetComponents<Button>().FirstOrDefault(), "button");
            // A real click in Unity reaches onClick only through the event system's raycast, so a
            // button covered by another graphic is not pressed. Here onClick is invoked directly,
            // whatever lies over the button.
            Guard(() => b.onClick.Invoke());
        }

        void TypeText(string name, string text)
        {
            var go = Find(name) ?? Widget(name, typeof(InputField));
            var field = go.GetComponents<InputField>().FirstOrDefault();
            if (field != null)
            {
                Usable(go, field, "input field");
                // In Unity, typing changes an InputField one character at a time, and onEndEdit is
                // raised only when the field is submitted or loses focus. Here the whole text is
                // set in one assignment and onEndEdit follows at once, so every type command ends
                // the edit.
                Guard(() => field.text = text);
                Guard(() => field.onEndEdit.Invoke(text));
                return;
            }
            // a Text that the user types into (the code reads the text of an input field's Text)
            var label = go.GetComponents<Text>().FirstOrDefault();
            if (label == null) throw new CommandError(go.name + " has no input field");
            if (!go.activeInHierarchy) throw new CommandError(go.name + " is not shown");
            // A Unity Text cannot be typed into by the user. Here its text is simply replaced, and
            // no event is raised.
            label.text = text;
        }

        void Call(string target, List<string> args)
        {
            int colon = target.LastIndexOf(':'); // <object>:<Component>.<Method>: the component on that object (a prefab copy's)
            var on = colon > 0 ? Find(target.Substring(0, colon)) ?? throw new CommandError("no object " + target.Substring(0, colon)) : null;
            target = target.Substring(colon + 1);
            int dot = target.LastIndexOf('.');
            if (dot <= 0) throw new CommandError("call <Component>.<Method> [args]");
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            var type = Types.Find(typeName) ?? throw new CommandError("no component type " + typeName);
            var comp = on != null ? on.GetComponent(type) ?? throw new CommandError(on.name + " has no " + typeName) : Objects.All().OrderBy(g => g.activeInHierarchy ? 0 : 1).SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(c => type.IsInstanceOfType(c))
                ?? throw new CommandError("no " + typeName + " in the scene");
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && m.GetParameters().Length == args.Count).ToList();
            if (methods.Count == 0) throw new CommandError(typeName + " has no public " + methodName + " taking " + args.Count + " argument(s)");
            object[] values = null;
            MethodInfo method = null;
            string why = null;
            foreach (var m in methods)
            {
                try { values = m.GetParameters().Select((p, i) => Argument(args[i], p.ParameterType)).ToArray(); method = m; break; }
                catch (CommandError e) { why = e.Message; }
            }
            if (method == null) throw new CommandError(why);
            Guard(() =>
            {
                var result = method.Invoke(comp, values);
                if (result is IEnumerator routine) ((MonoBehaviour)comp).StartCoroutine(routine);
                else if (method.ReturnType != typeof(void)) Emit("= " + (result ?? "null"));
            });
        }

        object Argument(string text, System.Type t)
        {
            if (text.StartsWith("@") && text.Length > 1)
            {
                if (!typeof(Object).IsAssignableFrom(t)) throw new CommandError("a " + t.Name + " cannot be an object");
                var go = Find(text.Substring(1)) ?? Widget(text.Substring(1), t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) ? null : t);
                if (t == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
                var c = go.GetComponent(t);
                if (c == null) throw new CommandError(go.name + " has no " + t.Name);
                return c;
            }
            try
            {
                if (t == typeof(string)) return text;
                if (t == typeof(bool)) return text == "on" || bool.Parse(text);
                if (t.IsEnum) return Enum.Parse(t, text, true);
                if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            catch (Exception) { throw new CommandError("not a " + t.Name + ": " + text); }
            throw new CommandError("a " + t.Name + " cannot be given on the command line");
        }

        void Key(string name)
        {
            if (!Enum.TryParse(name, true, out KeyCode key)) throw new CommandError("no key " + name);
            Input.SetKey(key);
            Engine.Frame();
        }

        void Drag(GameObject go, float dx, float dy)
        {
            Physics.Pointed = go.transform; // the object dragged (or tapped: drag 0 0) is under the pointer
            go.SendMessage("OnMouseDown"); // pressed where the pointer is, then moved
            Input.SetDrag(dx, dy);
            // Unity raises OnMouseDown and OnMouseDrag only for a press over the object's
            // collider, and then OnMouseUp and OnMouseUpAsButton on release. Here the messages go
            // straight to the object, and no release message follows the drag.
            go.SendMessage("OnMouseDrag");
            Engine.Frame();
        }

        void Pick(string path)
        {
            var pick = Engine.PendingPick;
            if (pick == null) throw new CommandError("no picker is open");
            if (path.Length == 0) throw new CommandError("pick <path> | pick cancel");
            Engine.PendingPick = null;
            string answer = path == "cancel" ? null : System.IO.Path.GetFullPath(Unquote(path));
            Guard(() => pick.Value.answer(answer));
        }

        /// <summary>Frames until the requests in flight end and the given game time has passed.</summary>
        public void Wait(float seconds)
        {
            float until = Time.time + seconds;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            bool wasWaiting = false; // a request that ended since the last frame: one more frame runs its callback
            while (!Engine.QuitRequested && clock.Elapsed.TotalSeconds < 120)
            {
                bool waiting = Engine.RequestsInFlight > 0;
                if (!waiting && !wasWaiting && Time.time >= until) break;
                Engine.Frame();
                if (waiting) Thread.Sleep(1);
                wasWaiting = waiting;
            }
            if (Engine.RequestsInFlight > 0) Emit("error: requests still in flight after 120 s");
        }

        // ---- show ----

        void Show(GameObject from, bool all)
        {
            if (from != null && !all && !from.activeInHierarchy) { Emit(Objects.Path(from) + " is not shown (show -a shows it)"); return; }
            var roots = from != null ? new List<GameObject> { from } : Objects.All().Where(g => g.transform.parent == null).ToList();
            var lines = new List<string>();
            foreach (var r in roots) ShowTree(r, 0, all, from != null, lines);
            if (lines.Count == 0) lines.Add("(nothing shown)");
            foreach (var l in lines) Emit(l);
        }

        /// <summary>Adds the object's line and its children's; false when nothing under it is shown.</summary>
        static bool ShowTree(GameObject go, int depth, bool all, bool full, List<string> lines)
        {
            if (!all && !go.activeInHierarchy) return false;
            int at = lines.Count;
            var seen = Seen(go, full);
            bool any = false;
            foreach (Transform child in go.transform) any |= ShowTree(child.gameObject, depth + 1, all, full, lines);
            // an object whose graphics show nothing (an empty text, an image) is left out; a plain object (a screen) is not
            if (!all && seen.Count == 0 && !any && go.GetComponents<Graphic>().Length > 0) return false;
            lines.Insert(at, new string(' ', depth * 2) + go.name + (go.activeSelf ? "" : " (off)") + (seen.Count > 0 ? "  " + string.Join("  ", seen) : ""));
            return true;
        }

        /// <summary>What the user sees of an object: texts, input fields, toggles, dropdowns, buttons, a web view's page.</summary>
        static List<string> Seen(GameObject go, bool full)
        {
            var seen = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) continue;
                string off = c is Selectable s && !s.interactable ? " disabled" : "";
                switch (c)
                {
                    case InputField f: seen.Add("[input \"" + Clip(f.text, full) + "\"" + off + "]"); break;
                    case Toggle t: seen.Add((t.isOn ? "[x]" : "[ ]") + off); break;
                    case Dropdown d:
                        seen.Add("[dropdown " + d.value + (d.value >= 0 && d.value < d.options.Count ? " \"" + Clip(d.options[d.value].text, full) + "\"" : "") + " of " + d.options.Count + off + "]");
                        break;
                    case Button _: seen.Add("[button" + off + "]"); break;
                    case Text t: if (!string.IsNullOrEmpty(t.text)) seen.Add("\"" + Clip(t.text, full) + "\""); break;
                    case Animation a:
                        foreach (var st in a.OfType<AnimationState>().Where(st => a.IsPlaying(st.name))) seen.Add("[animation " + st.name + (st.speed < 0 ? " backward" : " forward") + "]");
                        break;
                    default:
                        var page = WebPage(c, full);
                        if (page != null) seen.Add(page);
                        break;
                }
            }
            return seen;
        }

        /// <summary>The text of the page that a web view shows (the UniWebView stand-in's page text), or null.</summary>
        static string WebPage(Component c, bool all)
        {
            if (!(c is UniWebView w)) return null;
            return w.Visible ? "[page \"" + Clip(w.PageText, all) + "\"]" : all ? "[web view hidden]" : null;
        }

        static string Clip(string s, bool full)
        {
            s = (s ?? "").Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n").Replace("\"", "\\\"");
            return full || s.Length <= 160 ? s : s.Substring(0, 157) + "...";
        }

        // ---- parsing ----

        /// <summary>Words, with "double quotes" around a word that holds spaces.</summary>
        static List<string> Split(string s)
        {
            var words = new List<string>();
            var w = new StringBuilder();
            bool quoted = false, has = false;
            foreach (char ch in s)
            {
                if (ch == '"') { quoted = !quoted; has = true; continue; }
                if (ch == ' ' && !quoted) { if (has) words.Add(w.ToString()); w.Clear(); has = false; continue; }
                w.Append(ch); has = true;
            }
            if (has) words.Add(w.ToString());
            return words;
        }

        static string Unquote(string s)
        {
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }
    }

    /// <summary>The live objects, found by name or path as the commands name them.</summary>
    static class Objects
    {
        public static IEnumerable<GameObject> All()
        {
            return (Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[] ?? new GameObject[0]).Where(g => g != null);
        }

        public static string Path(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.gameObject.name);
            return string.Join("/", parts);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int nth = 1, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash); else nth = 1;
            var all = All().ToList();
            var found = all.Where(g => Path(g) == name.TrimStart('/') || name.Contains('/') && Path(g).EndsWith("/" + name) || g.name == name)
                .OrderBy(g => g.activeInHierarchy ? 0 : 1).Skip(nth - 1).FirstOrDefault();
            if (found != null) return found;
            // "Component.field": the object that a scene component's field holds
            int dot = name.IndexOf('.');
            if (dot <= 0 || name.Contains('/')) return null;
            var type = Types.Find(name.Substring(0, dot));
            var field = type?.GetField(name.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) return null;
            return all.OrderBy(g => g.activeInHierarchy ? 0 : 1).SelectMany(g => g.GetComponents<Component>()).Where(c => type.IsInstanceOfType(c))
                .Select(c => field.GetValue(c)).Select(v => v as GameObject ?? (v as Component)?.gameObject).Where(g => g != null).Skip(nth - 1).FirstOrDefault();
        }
    }
}
