/*
 * Keeps listed objects switched off while a registered instance exists: other code adds objects
 * through DisableObject, and LateUpdate deactivates each one every frame, dropping entries that
 * are null or destroyed. Registration happens in Start, so calls made before then are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class SpectatorMode : MonoBehaviour
{
    public List<GameObject> DisableObjectsInSpectatorMode = new List<GameObject>();

    private static SpectatorMode m_instance;

    void Start()
    {
        m_instance = this;
    }

    void LateUpdate () 
    {
        List<GameObject> newDisableObjectsInSpectatorMode = new List<GameObject>();

        foreach(var go in DisableObjectsInSpectatorMode)
        {
            if(go == null)
                continue;

            go.SetActive(false);
            newDisableObjectsInSpectatorMode.Add(go);
        }

        DisableObjectsInSpectatorMode = newDisableObjectsInSpectatorMode;
    }

    public static void DisableObject(GameObject go)
    {
        if(! m_instance)
            return;

        m_instance.DisableObjectsInSpectatorMode.Add(go);
    }

    public static bool IsEnabled
    {
        get
        {
            return m_instance != null && m_instance.enabled;
        }
    }
}
