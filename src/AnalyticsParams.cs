/*
 * Holds per-object analytics settings that are read through static helpers. EventID can replace
 * the event name, and prio decides whether clicks on that object get reported.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsParams : MonoBehaviour
{
    public enum Prio
    {
        Exclude,
        IncludeOnce,
        IncludeAlways
    }

    public Prio prio = Prio.IncludeOnce;
    public string EventID = string.Empty;
    private int m_sendCount = 0;

    private void Awake()
    {
        m_sendCount = 0;
    }

    public static AnalyticsParams GetParams(GameObject go)
    {
        if (go == null)
        {
            return null;
        }

        return go.GetComponent<AnalyticsParams>();
    }

    public static string GetEventID(GameObject go, string defaultEventID)
    {
        AnalyticsParams ap = GetParams(go);
        // A null or empty EventID falls back to the caller's default name.
        if (ap != null && ap.EventID != null && ap.EventID != string.Empty)
        {
            return ap.EventID;
        }
        return defaultEventID;
    }

    public static void SignalSent(GameObject go)
    {
        AnalyticsParams ap = GetParams(go);
        if (ap != null)
        {
            // Counts per component instance, and Awake resets it, so the IncludeOnce limit starts
            // over with each new instance.
            ap.m_sendCount++;
        }
    }

    public static bool ShouldInclude(GameObject go)
    {
        AnalyticsParams ap = GetParams(go);
        if (ap == null)
        {
            return false;
        }
        if (ap.prio == Prio.Exclude)
        {
            return false;
        }

        if (ap.prio == Prio.IncludeAlways)
        {
            return true;
        }

        // No component, Exclude, or an IncludeOnce object already signalled all give false, so
        // buttons without AnalyticsParams are not reported.
        if (ap.prio == Prio.IncludeOnce && ap.m_sendCount == 0)
        {
            return true;
        }
        return false;
    }
}
