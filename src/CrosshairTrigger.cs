/*
 * Fires one UnityEvent, set up in the inspector, when any collider enters this object's trigger,
 * leaves it, or both, depending on the two flags.
 */
using UnityEngine;
using UnityEngine.Events;

public class CrosshairTrigger : MonoBehaviour {

    public LayerMask Layer;
    public UnityEvent Event;

    public bool InvokeOnEnter;
    public bool InvokeOnExit;

    void OnTriggerEnter(Collider other) {
        if (Event != null && InvokeOnEnter) {
            Event.Invoke();
        }
    }

    void OnTriggerExit(Collider other) {
        if (Event != null && InvokeOnExit) {
            Event.Invoke();
        }
    }
}
