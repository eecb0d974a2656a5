// Stand-in for the Unity engine: assets that scenes hand to scripts (TextAsset, Sprite), Resources and Caching.
// Nothing is rendered, so a Sprite is a named placeholder. Resources.FindObjectsOfTypeAll returns the live objects of a
// type, inactive ones included, and the loaded asset bundles.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        string decoded;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        /// <summary>For the host: an asset with the given bytes (a file's content).</summary>
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public byte[] bytes { get { return data; } }
        public string text
        {
            get
            {
                if (decoded == null)
                {
                    int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                    decoded = Encoding.UTF8.GetString(data, skip, data.Length - skip);
                }
                return decoded;
            }
        }
        public override string ToString() { return text; }
    }

    public sealed class Sprite : Object { }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Engine.LiveObjects<Object>(false).Concat(AssetBundle.loaded).Where(type.IsInstanceOfType).ToList();
            var result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool ClearCache() { return true; }
    }
}
