// Stand-in for the Unity engine: the Java bridge (AndroidJavaClass, AndroidJavaObject). There is no Java VM: calls are
// reported to the host ("android: ..."), an object result is a new stand-in object that names the call, and any
// other result is the type's default.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string description;

        public AndroidJavaObject(string className, params object[] args) { description = Describe(className, args); }
        internal AndroidJavaObject(string description) { this.description = description; }

        public void Call(string methodName, params object[] args) { Result<object>(methodName, args, true); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(methodName, args, true); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(methodName, args, true); }
        public T GetStatic<T>(string fieldName) { return Result<T>(fieldName, null, false); }
        public void Dispose() { }
        public override string ToString() { return description; }

        T Result<T>(string member, object[] args, bool call)
        {
            var what = call ? Describe(description + "." + member, args) : description + "." + member;
            if (call) Engine.Report?.Invoke("android: " + what);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(what) : default(T);
        }
        static string Describe(string name, object[] args) { return name + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a is string s ? "\"" + s + "\"" : a?.ToString() ?? "null")) + ")"; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
