// Stand-in for the Unity engine: AssetBundle. The bytes are a zip archive whose entries are the assets, and the
// archive's comment is the bundle's own name. Names match case-insensitively, in this order: the entry's path, its
// file name, its file name without extension (so a GameObject entry is best named without one, e.g. "d6t"). A
// TextAsset gets the entry's bytes; a Sprite is a blank placeholder; a GameObject asset is a text entry listing its
// descendants' paths, one per line ("Systems/Hydraulic/1234567--Pump"), and becomes a hierarchy that is not part of
// the scene until it is instantiated, as a prefab.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();   // lower-case path, file name, file name without extension
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        AssetBundle() { }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    bundle.name = zip.Comment ?? "";
                    var files = zip.Entries.Where(e => e.Name != "").Select(e =>
                    {
                        var ms = new MemoryStream();
                        using (var s = e.Open()) s.CopyTo(ms);
                        return (path: e.FullName.ToLowerInvariant(), data: ms.ToArray());
                    }).ToList();
                    foreach (var key in new Func<string, string>[] { p => p, Path.GetFileName, Path.GetFileNameWithoutExtension })
                        foreach (var f in files) bundle.entries.TryAdd(key(f.path), f.data);
                }
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is ArgumentNullException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            loaded.Add(bundle);
            return bundle;
        }

        public bool Contains(string name) { return entries.ContainsKey(name.ToLowerInvariant()); }

        public Object LoadAsset(string name, Type type)
        {
            var key = name.ToLowerInvariant() + "|" + type.Name;
            if (assets.TryGetValue(key, out var cached)) return cached;
            if (!entries.TryGetValue(name.ToLowerInvariant(), out var data)) return null;
            var assetName = Path.GetFileNameWithoutExtension(name);
            Object asset;
            if (type == typeof(GameObject)) asset = Prefab(assetName, Encoding.UTF8.GetString(data));
            else if (type == typeof(Sprite)) asset = new Sprite();
            else asset = new TextAsset(data);
            asset.name = assetName;
            return assets[key] = asset;
        }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (var a in assets.Values) a.destroyed = true;
            destroyed = true;
        }

        static GameObject Prefab(string name, string paths)
        {
            var root = new GameObject(name);
            foreach (var line in paths.Split('\n').Select(l => l.Trim()).Where(l => l != ""))
            {
                var t = root.transform;
                foreach (var part in line.Split('/'))
                {
                    var child = t.children.FirstOrDefault(c => c.gameObject.name == part);
                    if (child == null) { child = new GameObject(part).transform; child.SetParent(t); }
                    t = child;
                }
            }
            foreach (var t in root.transform.SelfAndDescendants()) Engine.objects.Remove(t.gameObject);
            return root;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public readonly Object asset;
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
    }
}
