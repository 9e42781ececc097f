/*
 * Deactivates its own GameObject as soon as it awakes, logging the object's name.
 */
using UnityEngine;

public class DisableOnAwake : MonoBehaviour
{
    void Awake()
    {
        Debug.Log(gameObject.name + " disabled.");
        gameObject.SetActive(false);
    }
}
