using UnityEngine;

/******************************************/
/// <summary>
/// Initializator class in charge of creating an instance of the social conection with the platform (google or iOS).
/// Main file = Social Service
/// </summary>
/******************************************/
public class SocialServiceActivator : MonoBehaviour
{

    public SocialServiceActivator()
    {
    }

    void Awake()
    {


        SocialPlatformsManager.Instance.OnAppStarted();
    }

    // Last at quit: the other objects' OnDestroy (e.g. the music volumes) queue their prefs first.
    void OnDestroy()
    {
        SocialPlatformsManager.Instance.UpdateCloudPrefs();
    }
}
