/*
 * Sends custom analytics events outside the editor. Awake hooks every Button to ButtonClickEvent,
 * including inactive ones. ButtonClickEvent asks AnalyticsParams whether to report, builds a
 * dotted path from the enclosing ObjectStateManager and sends it. Play time is also sent on
 * destroy and on quit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class AnalyticsService : MonoBehaviour
{
    private float secondsElapsed;
    public Button[] AllButtons;
    public ObjectStateManager[] AllStateManagers;
    public string CurrentStateHierarchy;
    public static int CustomEventCount;
    private void Awake()
    {
        CustomEventCount = 0;

        AllButtons = Resources.FindObjectsOfTypeAll<Button>();
        foreach(Button button in AllButtons)
        {
            // The foreach variable is fresh for each iteration, so each listener reports its own
            // button.
            button.onClick.AddListener(() => ButtonClickEvent(button));
        }
    }

    public static void CustomEvent(GameObject go, string name, Dictionary<string, object> customParams)
    {
        // Marked as sent before the build check, so in the editor an IncludeOnce button also stops
        // reporting after one click.
        AnalyticsParams.SignalSent(go);
        if(AnalyticsService.EnableInThisBuild)
        {
            name = AnalyticsParams.GetEventID(go, name);
            // Adds to the caller's dictionary, so passing one that already holds a "version" key
            // makes Dictionary.Add throw.
            customParams.Add("version", Application.version);
            AnalyticsEvent.Custom(name, customParams);
            Debug.Log("[Analytics][" + (CustomEventCount += 1) + "] " + name);
        }
    }

    public void CustomEvent(string name)
    {
        if(EnableInThisBuild)
        {
            Dictionary<string, object> customParams = new Dictionary<string, object>();
            customParams.Add("version", Application.version);

            AnalyticsEvent.Custom(name, customParams);
            Debug.Log("[Analytics][" + (CustomEventCount += 1) + "] " + name);
        }
    }

    public static bool EnableInThisBuild
    {
        get
        {
            // Editor sessions send no custom events; the Suspend and Quit events below do not
            // check this.
            if(Application.isEditor)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public void ButtonClickEvent(Button clickedButton)
    {
        if(!AnalyticsParams.ShouldInclude(clickedButton.gameObject))
        {
            return;
        }

        GameObject go = clickedButton.gameObject;

        ObjectStateManager sm = go.GetComponentInParent<ObjectStateManager>();
        // With a state path of "Menu" and a button named "Play", ButtonPath is "Menu.Play" and
        // StatePath keeps the trailing dot as "Menu."; without a state manager the prefix is empty
        // and the duration 0.
        string prefix = sm ? (sm.BuildStatePath() + ".") : string.Empty;
        float duration = sm ? sm.CurStateElapsedTime : 0;
        string buttonPath = prefix + go.name;


        Dictionary<string, object> customParams = new Dictionary<string, object>();
        customParams.Add("ButtonName", go.name);
        customParams.Add("ButtonPath", buttonPath);
        customParams.Add("StatePath", prefix);
        customParams.Add("StateDuration", duration);

        CustomEvent(clickedButton.gameObject, buttonPath, customParams);
    }

    void Update()
    {
        // Uses scaled frame time, so time spent at a time scale of 0 adds nothing.
        secondsElapsed += Time.deltaTime;
    }

    private void OnDestroy()
    {
        Dictionary<string, object> customParams = new Dictionary<string, object>();
        customParams.Add("seconds_played", secondsElapsed);
        AnalyticsEvent.Custom("Suspend", customParams);
    }

    private void OnApplicationQuit()
    {
        Dictionary<string, object> customParams = new Dictionary<string, object>();
        customParams.Add("seconds_played", secondsElapsed);
        AnalyticsEvent.Custom("Quit", customParams);
    }
}
