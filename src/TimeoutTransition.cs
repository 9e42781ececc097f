/*
 * Moves StateMan to TargetStateObject once the clock manager has spent longer than TimeoutDuration
 * in its current state. The clock defaults to StateMan when unset, and a zero or negative duration
 * disables the transition.
 */
using UnityEngine;

public partial class TimeoutTransition 
        : MonoBehaviour
{
    public float TimeoutDuration;

    public GameObject TargetStateObject;

    public ObjectStateManager StateManClock;

    public ObjectStateManager StateMan;

    void OnEnable()
    {
        if (!StateManClock)
            StateManClock = StateMan;
    }

    // Update is called once per frame
    void Update()
    {
        if (   StateManClock 
            && TargetStateObject 
            && TimeoutDuration > 0
            && StateManClock.CurStateElapsedTime > TimeoutDuration
            && StateMan
            )
        {
            StateMan.GotoStateObject(TargetStateObject);
        }
    }
}
