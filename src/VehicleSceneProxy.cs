/*
 * Exposes the scene's LocalPlayerProxy, searched again on every read.
 */
using UnityEngine;

public class VehicleSceneProxy : MonoBehaviour
{
    public LocalPlayerProxy SceneProxy
    {
        get
        {
            return FindObjectOfType<LocalPlayerProxy>();
        }
    }
}
