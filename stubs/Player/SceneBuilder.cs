// The host's part that Unity's scene loading would be: it turns a scene list (Scenes.cs) into live objects. Every
// serialised field of a project component that the list does not set is wired as Unity's loading of a scene and its
// prefabs would leave it (see DESIGN.md, "The player"); Awake/OnEnable run only once every field is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>A scene: its objects, in the order they are built and activated.</summary>
    public sealed class Scene : IEnumerable<Obj>
    {
        public readonly string Name;
        readonly List<Obj> objects = new List<Obj>();
        public Scene(string name) { Name = name; }
        public void Add(Obj obj) { objects.Add(obj); }
        public IEnumerator<Obj> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>One object of a scene list: name, components (type names), inspector values.</summary>
    public sealed class Obj
    {
        public readonly string Name;
        public readonly string[] Components;
        /// <summary>Name of another object of the list that holds this one; null = a root object.</summary>
        public string Parent;
        public bool Active = true;
        /// <summary>A page: what the code reaches under it (GetChild, Find) is its active content, not inactive templates.</summary>
        public bool Content;
        /// <summary>The text of the object's Text (a label that the scene shows).</summary>
        public string Label;
        /// <summary>Inspector values by "Component.field" (or "field" for the first component that has it); an engine
        /// component's too ("Image.color").</summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Obj(string name, params string[] components) { Name = name; Components = components; }
        public object this[string key] { set { Values[key] = value; } }
    }

    /// <summary>Inspector values that are not plain numbers, strings or bools.</summary>
    public static class V
    {
        /// <summary>A reference to an object of the scene list, or to what field "Component.field" of a scene component holds.</summary>
        public static object Ref(string name) { return new RefValue(name); }
        public static object Refs(params string[] names) { return new RefList(names); }
        /// <summary>A TextAsset from src/Assets/Data/&lt;name&gt;.* (left null when no such file).</summary>
        public static object Data(string name) { return new DataValue(name); }
        /// <summary>The object made for this field starts active (a message or page that the code never shows).</summary>
        public static readonly object Shown = new Made { Active = true };
        /// <summary>The widget made for this field starts not interactable.</summary>
        public static readonly object Disabled = new Made { Interactable = false };
        /// <summary>The Dropdown made for this field has these options.</summary>
        public static object Options(params string[] options) { return new Made { Options = options }; }
        /// <summary>The Text (or the Text of the object) made for this field shows this label.</summary>
        public static object Label(string text) { return new Made { Text = text, Active = true }; }
    }

    sealed class RefValue { public readonly string Name; public RefValue(string n) { Name = n; } }
    sealed class RefList { public readonly string[] Names; public RefList(string[] n) { Names = n; } }
    sealed class DataValue { public readonly string Name; public DataValue(string n) { Name = n; } }
    sealed class Made { public bool? Active, Interactable; public string[] Options; public string Text; }

    sealed class SceneBuilder
    {
        readonly Scene scene;
        readonly string dataFolder;
        readonly Dictionary<Obj, GameObject> built = new Dictionary<Obj, GameObject>();
        readonly List<Component> held = new List<Component>();
        readonly HashSet<(Component, string)> wired = new HashSet<(Component, string)>();

        SceneBuilder(Scene scene, string dataFolder) { this.scene = scene; this.dataFolder = dataFolder; }

        public static void Build(Scene scene, string dataFolder)
        {
            new SceneBuilder(scene, dataFolder).Run();
        }

        void Run()
        {
            // 1. every object inactive, parented, with its components (no Awake yet)
            foreach (var o in scene)
            {
                var go = new GameObject(o.Name) { layer = UILayer };
                go.SetActive(false);
                if (o.Content) Engine.HoldsContent(go);
                built[o] = go;
            }
            foreach (var o in scene.Where(o => o.Parent != null))
            {
                var parent = built.FirstOrDefault(p => p.Key.Name == o.Parent).Value;
                if (parent == null) Warn(o.Name + ": no parent " + o.Parent); else built[o].transform.SetParent(parent.transform);
            }
            foreach (var o in scene)
                foreach (var name in o.Components)
                {
                    var t = Types.Find(name);
                    if (t == null) { Warn(o.Name + ": no component type " + name + " (left out)"); continue; }
                    var c = built[o].AddComponent(t);
                    if (Types.IsProject(t)) held.Add(c);
                }
            foreach (var o in scene.Where(o => o.Label != null)) built[o].GetComponent<UnityEngine.UI.Text>().text = o.Label;
            // 2. inspector values, then the rest of the fields
            foreach (var o in scene)
            {
                var go = built[o];
                foreach (var key in o.Values.Keys)
                    if (FieldFor(go, key).field == null && !SetEngineValue(go, key, o.Values[key])) Warn(o.Name + ": no field " + key);
                foreach (var c in go.GetComponents<Component>().Where(c => Types.IsProject(c.GetType())))
                    Wire(c, o, new Dictionary<Type, Component>());
            }
            // 3. activation: children first take their own flag, then the roots in list order (Awake, OnEnable)
            foreach (var o in scene.Where(o => built[o].transform.parent != null)) built[o].SetActive(o.Active);
            foreach (var o in scene.Where(o => built[o].transform.parent == null && o.Active)) built[o].SetActive(true);
        }

        static void Warn(string message) { Console.Error.WriteLine("player: " + message); }

        static (Component comp, FieldInfo field) FieldFor(GameObject go, string key)
        {
            var comps = go.GetComponents<Component>().Where(c => Types.IsProject(c.GetType())).ToList();
            int dot = key.IndexOf('.');
            if (dot > 0)
            {
                var c = comps.FirstOrDefault(x => x.GetType().Name == key.Substring(0, dot));
                if (c != null) return (c, Types.SerializedFields(c.GetType()).FirstOrDefault(f => f.Name == key.Substring(dot + 1)));
            }
            foreach (var c in comps)
            {
                var f = Types.SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == key);
                if (f != null) return (c, f);
            }
            return (null, null);
        }

        /// <summary>An engine component's inspector value ("Image.color", "Renderer.enabled"); false when the key names none.</summary>
        bool SetEngineValue(GameObject go, string key, object value)
        {
            int dot = key.IndexOf('.');
            var t = dot > 0 ? Types.Find(key.Substring(0, dot)) : null;
            var f = t == null || Types.IsProject(t) ? null : t.GetField(key.Substring(dot + 1));
            if (f == null) return false;
            f.SetValue(go.GetComponent(t), Convert(value, f.FieldType, key));
            return true;
        }

        bool TryValue(Component c, Obj spec, FieldInfo f, out object value)
        {
            value = null;
            if (spec == null) return false;
            if (spec.Values.TryGetValue(c.GetType().Name + "." + f.Name, out value)) return true;
            if (spec.Values.TryGetValue(f.Name, out value)) return FieldFor(c.gameObject, f.Name).comp == c;
            return false;
        }

        /// <summary>Sets every serialised field of a project component: the list's value, else as Unity would.</summary>
        void Wire(Component c, Obj spec, Dictionary<Type, Component> prefabChain)
        {
            prefabChain = new Dictionary<Type, Component>(prefabChain) { [c.GetType()] = c };
            foreach (var f in Types.SerializedFields(c.GetType())) WireField(c, f, spec, prefabChain);
        }

        void WireField(Component c, FieldInfo f, Obj spec, Dictionary<Type, Component> prefabChain)
        {
            if (!wired.Add((c, f.Name))) return;
            var t = f.FieldType;
            object value = TryValue(c, spec, f, out object v) ? v : null;
            if (value != null && !(value is Made)) { Set(c, f, Convert(value, t, c.GetType().Name + "." + f.Name)); return; }
            var made = value as Made;
            if (typeof(Object).IsAssignableFrom(t))
            {
                Set(c, f, ObjectFor(c, f, made, prefabChain));
                return;
            }
            // not an engine object: what Unity's serialiser leaves in a field it owns
            if (f.GetValue(c) != null) return;
            if (t == typeof(string)) Set(c, f, "");
            else if (t.IsArray && Types.Serialisable(t.GetElementType())) Set(c, f, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Types.Serialisable(t.GetGenericArguments()[0])) Set(c, f, Activator.CreateInstance(t));
            else if (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) Set(c, f, Activator.CreateInstance(t));
        }

        static void Set(Component c, FieldInfo f, object value)
        {
            try { f.SetValue(c, value); }
            catch (ArgumentException) { Warn(c.GetType().Name + "." + f.Name + ": cannot hold " + value); }
        }

        /// <summary>The object a field of an engine type gets when the list does not name one.</summary>
        object ObjectFor(Component owner, FieldInfo f, Made made, Dictionary<Type, Component> prefabChain)
        {
            var t = f.FieldType;
            string name = owner.GetType().Name + "." + f.Name;
            // an object of the list named <Component>.<field> (a prefab or panel that the list describes)
            var declared = scene.FirstOrDefault(o => o.Name == name && (o.Parent == null || built[o].transform.parent == owner.transform
                || scene.Count(other => other.Name == name) == 1));
            if (declared != null)
            {
                var go = built[declared];
                if (go.transform.parent == null) go.transform.SetParent(owner.transform);
                return As(go, t, name);
            }
            if (Types.IsProject(t))
            {
                if (prefabChain.TryGetValue(t, out var inChain)) return inChain;
                var inScene = held.FirstOrDefault(h => t.IsInstanceOfType(h));
                if (inScene != null) return inScene;
                var go = MakeChild(owner, name, made?.Active ?? true);
                var c = go.AddComponent(t);
                Wire(c, null, prefabChain);
                return c;
            }
            if (t == typeof(GameObject))
            {
                var go = MakeChild(owner, name, made?.Active ?? false);
                Apply(go, made);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                var go = MakeChild(owner, name, made?.Active ?? true);
                var c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
                Apply(go, made);
                return t.IsInstanceOfType(c) ? c : null;
            }
            // assets: a TextAsset comes only from the list; an AssetBundle is never a scene's (Unity cannot hold one)
            if (t == typeof(TextAsset) || t == typeof(AssetBundle) || t.IsAbstract || t == typeof(Object)) return null;
            var asset = Types.New(t) as Object;
            if (asset != null) asset.name = name;
            return asset;
        }

        /// <summary>Unity's "UI" layer, which the scene's canvas objects are on (LanguagesManager translates only those).</summary>
        public const int UILayer = 5;

        static GameObject MakeChild(Component owner, string name, bool active)
        {
            var go = new GameObject(name) { layer = UILayer };
            go.transform.SetParent(owner.transform);
            if (!active) go.SetActive(false);
            return go;
        }

        static void Apply(GameObject go, Made made)
        {
            if (made == null) return;
            if (made.Options != null)
            {
                var d = go.GetComponent<UnityEngine.UI.Dropdown>();
                d.options = made.Options.Select(o => new UnityEngine.UI.Dropdown.OptionData(o)).ToList();
            }
            if (made.Text != null) go.GetComponent<UnityEngine.UI.Text>().text = made.Text;
            if (made.Interactable != null) foreach (var s in go.GetComponents<UnityEngine.UI.Selectable>()) s.interactable = made.Interactable.Value;
        }

        /// <summary>A list value converted to the field's type.</summary>
        object Convert(object value, Type t, string what)
        {
            switch (value)
            {
                case RefValue r:
                    var found = Resolve(r.Name);
                    if (found == null) { Warn(what + ": no object " + r.Name); return null; }
                    return found is GameObject go ? As(go, t, what) : found; // an asset that fields share (a material)
                case RefList list:
                    var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = list.Names.Select(n => Convert(new RefValue(n), element, what)).ToList();
                    if (t.IsArray) { var a = Array.CreateInstance(element, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var i in items) l.Add(i);
                    return l;
                case DataValue d:
                    var file = Directory.Exists(dataFolder) ? Directory.GetFiles(dataFolder).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == d.Name || Path.GetFileName(p) == d.Name) : null;
                    if (file == null) { Warn(what + ": no data file " + d.Name + " in " + dataFolder + " (left null)"); return null; }
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                case string[] strings:
                    if (t.IsArray) return strings;
                    return Activator.CreateInstance(t, new object[] { strings });
                default:
                    if (t.IsInstanceOfType(value)) return value;
                    if (t.IsEnum) return Enum.Parse(t, value.ToString(), true);
                    return System.Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>An object as the type of a field: itself, its transform or its component of that type.</summary>
        static object As(GameObject go, Type t, string what)
        {
            if (t == typeof(GameObject) || t == typeof(Object)) return go;
            if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                var c = go.GetComponent(t);
                if (c == null) Warn(what + ": " + go.name + " has no " + t.Name);
                return c;
            }
            Warn(what + ": a " + t.Name + " cannot refer to an object");
            return null;
        }

        /// <summary>An object of the list by name, or what field "Component.field" of a component in the scene holds (its
        /// object, or the asset itself).</summary>
        Object Resolve(string name)
        {
            var o = scene.FirstOrDefault(x => x.Name == name);
            if (o != null) return built[o];
            int dot = name.IndexOf('.');
            if (dot < 0) return null;
            var owner = held.FirstOrDefault(h => h.GetType().Name == name.Substring(0, dot));
            var f = owner == null ? null : Types.SerializedFields(owner.GetType()).FirstOrDefault(x => x.Name == name.Substring(dot + 1));
            if (f == null) return null;
            var spec = scene.FirstOrDefault(x => built[x] == owner.gameObject);
            WireField(owner, f, spec, new Dictionary<Type, Component> { [owner.GetType()] = owner });
            var v = f.GetValue(owner);
            return v as GameObject ?? (v as Component)?.gameObject ?? v as Object;
        }
    }

    /// <summary>Type look-ups shared by the scene builder and the commands.</summary>
    static class Types
    {
        static readonly Dictionary<string, Type> byName = new Dictionary<string, Type>();
        static List<Assembly> assemblies;

        public static Assembly ProjectAssembly { get { return typeof(PolicyChecker).Assembly; } }
        public static bool IsProject(Type t) { return t.Assembly == ProjectAssembly; }

        static IEnumerable<Assembly> Assemblies()
        {
            if (assemblies == null)
            {
                var list = new List<Assembly> { ProjectAssembly, typeof(GameObject).Assembly };
                foreach (var r in typeof(Types).Assembly.GetReferencedAssemblies())
                    try { var a = Assembly.Load(r); if (!list.Contains(a)) list.Add(a); } catch (Exception) { }
                assemblies = list;
            }
            return assemblies;
        }

        /// <summary>A component type by its name (project types first, then the engine's and the plug-ins').</summary>
        public static Type Find(string name)
        {
            if (byName.TryGetValue(name, out var t)) return t;
            foreach (var a in Assemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            return byName[name] = t;
        }

        /// <summary>The fields Unity would serialise: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && IsProject(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.GetCustomAttributes().Any(a => a is SerializeField)))
                        yield return f;
        }

        /// <summary>Whether Unity serialises a list or array of this element type.</summary>
        public static bool Serialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine";
        }

        /// <summary>A new instance: the parameterless constructor, else the shortest one with default arguments.</summary>
        public static object New(Type t)
        {
            try
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return Activator.CreateInstance(t, true);
                var ctor = t.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                return ctor?.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            }
            catch (Exception) { return null; }
        }
    }
}
