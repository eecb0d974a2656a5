// Stand-in for the Unity engine: WWW and WWWForm. A WWW sends real HTTP with HttpClient on a background task, so the
// scripts that busy-wait on isDone see it end, and coroutines that yield it wait until it is done. file:// URLs (and
// plain paths) read a file. Errors read like Unity's: "401 Unauthorized" for an error status, a message when the
// host cannot be reached or the device has no network (Application.internetReachability NotReachable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
        volatile bool done;
        byte[] data = new byte[0];
        string errorText;
        public readonly string url;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            int started = Engine.RequestStarted();
            Task.Run(async () =>
            {
                try { await Send(postData, headers); }
                catch (HttpRequestException e) when (e.StatusCode == null) { errorText = "Cannot connect to destination host"; }
                catch (Exception e) { errorText = e.Message; }
                finally { done = true; Engine.RequestEnded(started); }
            });
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
            {
                var path = url.Contains("://") ? Uri.UnescapeDataString(url.Substring(7)) : url;
                while (path.StartsWith("//")) path = path.Substring(1);
                if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
                if (File.Exists(path)) data = File.ReadAllBytes(path); else errorText = "Cannot read file: " + path;
                return;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable) { errorText = "Cannot resolve destination host"; return; }
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            foreach (var h in headers ?? new Dictionary<string, string>())
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using (var response = await client.SendAsync(request))
            {
                data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
            }
        }

        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text
        {
            get
            {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a request that is still running and
        /// frees its data.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); } }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
    }
}

// Imported by scripts that use nothing from them.
namespace UnityEngine.Networking { static class Imported { } }
namespace UnityEngine.Profiling { static class Imported { } }
