/*
 * Runs a state machine whose states are this object's direct children: entering a state activates
 * the child of that name, and leaving deactivates it. Entered states are pushed onto a history
 * list whose last entry is the current state, so GoBack can return to the previous one and
 * GotoStateWithPop can replace the current one. Each change rebuilds a dotted path through the
 * enclosing managers, shows it in StateText and relays it upward. Entering and leaving may also
 * report analytics events, with the time spent in the state.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public partial class ObjectStateManager : MonoBehaviour
{
    partial class State
    {
        public string name;
        public GameObject obj;
        /// <summary>
        /// Both are Time.time values; leaveTime stays -1 until LeaveState stamps it.
        /// </summary>
        public float enterTime;
        public float leaveTime;
    }

    public Text StateText;
    public UnityEvent OnStateChange;

    /// <summary>
    /// When true, the start state is entered once in Start; otherwise it is entered on every
    /// OnEnable, pushing it onto the existing history each time.
    /// </summary>
    public bool OnlyRunAtStart;
    public GameObject StartStateObject;

    /// <summary>
    /// Created in Awake, so CurState returns null before then.
    /// </summary>
    List<State> m_stateHistory;

    void Awake()
    {
        string ancPath = BuildStatePath();
        Debug.Log("[OSM] " + ancPath + ".Awake");

        m_stateHistory = new List<State>();

        // Disable all state object
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Starts every child inactive; only entering a state activates one.
            Transform child = transform.GetChild(i);
            GameObject go = child.gameObject;
            go.SetActive(false);
        }
    }

    void Start()
    {
        if (OnlyRunAtStart)
        {
            GotoStateObject(StartStateObject);
        }
    }

    void OnEnable()
    {
        if (!OnlyRunAtStart)
        {
            GotoStateObject(StartStateObject);
        }
    }

    void OnDisable()
    {
        // Deactivates the current child but keeps it on the history, so the state is still current
        // after disabling.
        LeaveState();
    }

    State CurState
    {
        get
        {
            if (m_stateHistory == null) return null;
            if (m_stateHistory.Count == 0) return null;
            return m_stateHistory[m_stateHistory.Count - 1];
        }
    }

    public float CurStateElapsedTime
    {
        get
        {
            // Seconds since the current state was last entered, or 0 with no state; GoBack resets
            // enterTime, so the count restarts on return.
            if (CurState == null) return 0.0f;
            return Time.time - CurState.enterTime;
        }
    }

    ObjectStateManager Parent
    {
        get
        {
            if (transform.parent == null) return null;
            // The search starts at the parent transform because GetComponentInParent also checks
            // the object itself and would otherwise return this manager.
            return transform.parent.GetComponentInParent<ObjectStateManager>();
        }
    }

    void NotifyStateChange(string sourcePath)
    {
        if (StateText != null)
        {
            StateText.text = sourcePath;
        }

        if (Parent)
        {
            // The source path is relayed unchanged, so every enclosing manager's StateText shows
            // the path of the deepest change.
            Parent.OnDecendantStateChange(this, sourcePath);
        }
    }

    // To be called by child OSM
    void OnDecendantStateChange(ObjectStateManager decendent, string sourcePath)
    {
        NotifyStateChange(sourcePath);
    }

    public string BuildStatePath()
    {
        string curState = CurStateName;
        ObjectStateManager parent = Parent;
        // Recurses up to the root and appends on the way back: a root in state Menu with a child
        // manager in state Options gives Menu.Options, and a manager with no state contributes
        // [NoState].
        return parent != null ? parent.BuildStatePath() + "."+ curState : curState;
    }

    public string CurStateName
    {
        get
        {
            return (CurState != null) ? CurState.name : "[NoState]";
        }

    }

    void PushState(State state)
    {
        m_stateHistory.Add(state);
        // The notification comes after the add, so the path already ends with the new state.
        NotifyStateChange(BuildStatePath());
    }

    void PopState()
    {
        // On an empty history, returns without notifying.
        if (m_stateHistory.Count == 0) return;
        m_stateHistory.RemoveAt(m_stateHistory.Count - 1);
        NotifyStateChange(BuildStatePath());
    }

    void TransitionIn(GameObject go)
    {
        go.SetActive(true);
        OnStateChange.Invoke();
    }

    void TransitionOut(GameObject go)
    {
        go.SetActive(false);
    }

    GameObject GetStateObjectByName(string stateName)
    {
        Transform t = transform.Find(stateName);
        if (t == null) return null;
        return t.gameObject;
    }

    void LeaveState()
    {
        // Reports and deactivates only while the current child is still active, so a second
        // LeaveState on the same state only resets StateText.
        if (CurState != null && CurState.obj.activeSelf)
        {
            string curPath = BuildStatePath();

            if (AnalyticsParams.ShouldInclude(CurState.obj))
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("StateName", CurState.obj.name);
                param.Add("StatePath", curPath);
                // Measured before leaveTime is stamped, from enterTime to now.
                param.Add("StateDuration", CurStateElapsedTime);
                string eventID = AnalyticsParams.GetEventID(CurState.obj, curPath + ".Leave");
                AnalyticsService.CustomEvent(CurState.obj, eventID, param);
            }

            CurState.leaveTime = Time.time;
            Debug.Log("[OSM] Leaving " + curPath + " at time " + CurState.leaveTime.ToString("0.00"));
            TransitionOut(CurState.obj);
        }

        if (StateText != null)
        {
            StateText.text = "(no state)";
        }
    }

    void EnterState()
    {
        string curPath = BuildStatePath();

        // Assumes CurState is non-null; every caller pushes a state or checks for null first.
        if (AnalyticsParams.ShouldInclude(CurState.obj))
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("StateName", CurState.obj.name);
            param.Add("StatePath", curPath); 
            string eventID = AnalyticsParams.GetEventID(CurState.obj, curPath + ".Enter");
            AnalyticsService.CustomEvent(CurState.obj, eventID, param);
        }

        // enterTime is not set here; CreateState or GoBack sets it before this call.
        Debug.Log("[OSM] Entering " + curPath + " at time " + CurState.enterTime.ToString("0.00"));
        TransitionIn(CurState.obj);
    }

    public void GoBack()
    {
        Debug.Log("[OSM] " + gameObject.name + ".GotoBack()");
        // History [A,B] becomes [A]: B is left, popped, and A is re-entered with a fresh
        // enterTime.
        LeaveState();
        PopState();
        if (CurState != null)
        {
            CurState.enterTime = Time.time;
            EnterState();
        }
        else
        {
            Debug.Log("[OSM] WARNING: No previous state not found!");
        }
    }

    // Return to target state
    public void GotoStateWithPop(string stateName)
    {
        Debug.Log("[OSM] " + gameObject.name + ".GotoStateWithPop(" + stateName + ")");
        GotoStateInternal(stateName, true);
    }

    // Always go forward
    public void GotoState(string stateName)
    {
        Debug.Log("[OSM] " + gameObject.name + ".GotoState(" + stateName + ")");
        GotoStateInternal(stateName, false);
    }

    void GotoStateInternal(string stateName, bool pop)
    {
        // Leaving happens before the lookup, so an unknown name leaves no child active while the
        // history stays unchanged.
        LeaveState();
        State state = CreateState(stateName);
        if (state != null)
        {
            // With pop, going to C from [A,B] gives [A,C]; without pop it gives [A,B,C].
            if (pop && CurState != null)
            {
                Debug.Log("[OSM] Popping " + CurState.name + " at time " + CurState.leaveTime.ToString("0.00"));
                PopState();
            }
            PushState(state);
            EnterState();
        }
        else
        {
            Debug.Log("[OSM] WARNING: State " + stateName + " not found!");
        }
    }

    State CreateState(string stateName)
    {
        // transform.Find with a plain name searches only direct children.
        GameObject go = GetStateObjectByName(stateName);
        if (go == null) return null;

        State state = new State();
        state.obj = go;
        state.name = stateName;
        state.enterTime = Time.time;
        state.leaveTime = -1.0f;

        return state;
    }

    public void GotoStateObject(GameObject stateObject)
    {
        if (stateObject == null)
        {
            Debug.LogError("[OSM] Target state object of " + gameObject.name + " is null!");
            return;
        }

        // Looks up the state by name, so with duplicate child names the entered object may not be
        // stateObject itself.
        GotoState(stateObject.name);
    }
}
