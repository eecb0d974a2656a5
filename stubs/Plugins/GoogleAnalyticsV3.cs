// Stand-in for the GoogleAnalyticsV3 plug-in (an analytics service: not rebuilt): sessions, screens and events are
// reported.
using System.Collections.Generic;
using UnityEngine;

public class EventHitBuilder
{
    readonly List<string> parts = new List<string>();
    public EventHitBuilder SetEventCategory(string category) { parts.Add(category); return this; }
    public EventHitBuilder SetEventAction(string action) { parts.Add(action); return this; }
    public EventHitBuilder SetEventLabel(string label) { parts.Add(label); return this; }
    /// <summary>
    /// Index and value are ignored here; the plug-in sends the custom dimension with the hit.
    /// </summary>
    public EventHitBuilder SetCustomDimension(int index, string value) { return this; }
    public override string ToString() { return string.Join(" / ", parts); }
}

public class GoogleAnalyticsV3 : MonoBehaviour
{
    void Record(string hit)
    {
        Engine.Report("analytics: " + hit);
    }

    public void StartSession() { Record("session started"); }

    public void LogScreen(string title) { Record("screen " + title); }

    public void LogEvent(EventHitBuilder builder) { Record("event " + builder); }
}
