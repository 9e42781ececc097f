/*
 * Only logs a deprecation warning naming its GameObject on Awake.
 */
using UnityEngine;

public class AnalyticsEventAction : MonoBehaviour
{
    void Awake()
    {
        Debug.LogWarning("DEPRECATED AnalyticsEventAction on " + gameObject.name);
    }
}
