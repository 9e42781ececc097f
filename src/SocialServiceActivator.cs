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

    void OnApplicationQuit()
    {
        SocialPlatformsManager.Instance.UpdateCloudPrefs();
    }
}
