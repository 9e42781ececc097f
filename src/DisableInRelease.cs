/*
 * Deactivates its GameObject on Update whenever the build is not a development build.
 */
using UnityEngine;

public class DisableInRelease : MonoBehaviour
{
    void Update()
    {
        if (!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
        }
    }
}
