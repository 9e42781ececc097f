using UnityEngine;

/// <summary>
/// iOS Cloud Permission.
/// Main file = iOSManager
/// </summary>
public static class iOSICloudPermission
{
    public static void VerifyPermission(string gameObjectName, string callbackName)
    {
    }
}
