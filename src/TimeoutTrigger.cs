/*
 * Invokes OnTimeoutEvent once when more than TimeoutDuration seconds of Time.time pass after
 * enabling; re-enabling restarts the wait, and a zero or negative duration never fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimeoutTrigger : MonoBehaviour
{
    public float TimeoutDuration;
    public UnityEvent OnTimeoutEvent;

    private bool m_triggered;
    private float m_startTime;

    private void OnEnable()
    {
        m_startTime = Time.time;
        m_triggered = false;
    }

    void Update()
    {
        if(OnTimeoutEvent == null)
            return;

        if (m_triggered)
            return;

        var elapsed = Time.time - m_startTime;
        if (TimeoutDuration > 0 && elapsed > TimeoutDuration)
        {
            OnTimeoutEvent.Invoke();
            m_triggered = true;
        }
    }
}
