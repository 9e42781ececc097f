// The main scene's services: sign-in and cloud save (SocialServiceActivator), analytics (AnalyticsService hooks every
// button; AnalyticsParams on the screens and buttons: the splash excluded, screens always, buttons once) and the
// object the native deep-link plug-in sends onDeeplink to (UnityDeeplinks).
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
    public static AnalyticsService Analytics;

    static partial void BuildServices()
    {
        Ui.Obj("SocialServices").AddComponent<SocialServiceActivator>();
        Analytics = Ui.Obj("Analytics").AddComponent<AnalyticsService>();
        Ui.Obj("UnityDeeplinks").AddComponent<UnityDeeplinks>();
        AddAnalyticsParams(AppState.transform);
        Splash.GetComponent<AnalyticsParams>().prio = AnalyticsParams.Prio.Exclude;
    }

    static void AddAnalyticsParams(Transform parent)
    {
        bool states = parent.GetComponent<ObjectStateManager>() != null;
        foreach (Transform child in parent)
        {
            if (child.GetComponent<AnalyticsParams>() == null && (states || child.GetComponent<Button>() != null))
                child.gameObject.AddComponent<AnalyticsParams>().prio = states ? AnalyticsParams.Prio.IncludeAlways : AnalyticsParams.Prio.IncludeOnce;
            AddAnalyticsParams(child);
        }
    }
}
