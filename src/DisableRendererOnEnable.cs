using UnityEngine;


//This script covers the issue of renderers being enabled when the game object is not active (mainly for use with magic lantern particles)
public class DisableRendererOnEnable : MonoBehaviour
{

    // Use this for initialization
    private void OnEnable()
    {
        GetComponent<Renderer>().enabled = false;

    }
}
