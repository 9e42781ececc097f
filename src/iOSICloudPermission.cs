using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// iOS Cloud Permission.
/// Main file = iOSManager
/// </summary>
public static class iOSICloudPermission
{
    // The native side answers with UnitySendMessage(gameObjectName, callbackName, "true" or "false").
    [DllImport("__Internal")]
    static extern void _VerifyICloudPermission(string gameObjectName, string callbackName);

    public static void VerifyPermission(string gameObjectName, string callbackName)
    {
        _VerifyICloudPermission(gameObjectName, callbackName);
    }
}
