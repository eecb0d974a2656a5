// Stand-in for the UniWebView plug-in (a web view, which renders pages: not rebuilt). Load(url) puts a fresh
// anti-forgery token in place of "[anti-forgery-token]" (kept in AntiForgeryToken), GETs the page without following
// redirects (a file:// page is read from disk), and raises OnPageStarted(view, url) for a redirect to a non-http
// scheme (the app's OAuth redirect). Cookies that pages set are kept (GetCookie, ClearCookies). PageText is the text of the page shown, for the player's
// `show`. There is no script engine: EvaluateJavaScript answers an empty payload, and a script is reported when it
// differs from the last one (the PVZ page is polled every frame).
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebViewNativeResultPayload
{
    public string data = "";
}

public class UniWebView : MonoBehaviour
{
    public static string AntiForgeryToken;
    static readonly CookieContainer cookies = new CookieContainer();
    static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies });

    /// <summary>The value of a cookie that the pages shown set for the url ("" when none).</summary>
    public static string GetCookie(string url, string key, bool skipEncoding = false) { return cookies.GetCookies(new Uri(url))[key]?.Value ?? ""; }

    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public event PageStartedDelegate OnPageStarted;

    public RectTransform ReferenceRectTransform;
    public string Url { get; private set; }
    public string PageText { get; private set; }
    public bool Visible { get; private set; }
    string lastScript;

    public void Load(string url, bool skipEncoding = false, string readAccessURL = null)
    {
        AntiForgeryToken = Guid.NewGuid().ToString("N");
        if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) // a local page (the unzipped PVZ viewer)
        {
            var path = Uri.UnescapeDataString(url.Substring(7));
            while (path.StartsWith("//")) path = path.Substring(1);
            Url = url;
            PageText = System.IO.File.Exists(path) ? TextOf(System.IO.File.ReadAllText(path)) : "(the page could not be loaded)";
            return;
        }
        Fetch(url.Replace("[anti-forgery-token]", AntiForgeryToken));
    }

    void Fetch(string requested)
    {
        Url = requested;
        int started = Engine.RequestStarted();
        client.GetAsync(requested).ContinueWith(t => Engine.Post(() =>
        {
            Engine.RequestEnded(started);
            Loaded(requested, t.IsFaulted ? null : t.Result);
        }));
    }

    void Loaded(string requested, HttpResponseMessage response)
    {
        if (this == null || requested != Url) return;
        if (response == null) { PageText = "(the page could not be loaded)"; return; }
        var location = response.Headers.Location;
        if ((int)response.StatusCode / 100 == 3 && location != null)
        {
            var next = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(requested), location).ToString();
            if (next.StartsWith("http")) Fetch(next);
            else OnPageStarted?.Invoke(this, next);
            return;
        }
        PageText = TextOf(response.Content.ReadAsStringAsync().Result);
    }

    public void LoadHTMLString(string htmlString, string baseUrl, bool skipEncoding = false)
    {
        Url = baseUrl;
        PageText = TextOf(htmlString);
    }

    static string TextOf(string html)
    {
        var text = Regex.Replace(html ?? "", "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<(br|/p|/div|/tr|/h[1-6]|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " "));
        return Regex.Replace(Regex.Replace(text, "[ \t\r]+", " "), "\\s*\n\\s*", "\n").Trim();
    }

    public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    {
        Visible = true;
        completionHandler?.Invoke();
        return true;
    }

    public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    {
        Visible = false;
        completionHandler?.Invoke();
        return true;
    }

    public void CleanCache() { }

    public void ClearCookies() { foreach (Cookie cookie in cookies.GetAllCookies()) cookie.Expired = true; }

    public void SetZoomEnabled(bool enabled) { }

    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        if (jsString != lastScript) Engine.Report("webview script: " + jsString);
        lastScript = jsString;
        if (completionHandler != null) Engine.Post(() => completionHandler(new UniWebViewNativeResultPayload()));
    }
}
