// Stand-in for the FSG.iOSKeychain plug-in (the iOS keychain): values are kept in memory for the process's life.
// GetValue of a key never set gives "" (the caller treats an empty key as a lost one). Reached only on iOS.
using System.Collections.Generic;

namespace FSG.iOSKeychain
{
    public static class Keychain
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetValue(string key, string value)
        {
            lock (values)
                values[key] = value;
        }

        public static string GetValue(string key)
        {
            lock (values)
                return values.TryGetValue(key, out string value) && value != null ? value : "";
        }
    }
}
