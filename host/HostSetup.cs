// What Unity's build settings and Resources folders hold: the registered assets and scenes.
using System;
using StandIn;

public static partial class HostSetup
{
    public static void Register()
    {
        // The outside hosts the code names go to stubs/Services on this machine unless UNITY_HOST_MAP says otherwise.
        if (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") == null)
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "api.opensea.io=127.0.0.1:5050,api.cryptokitties.co=127.0.0.1:5050,192.168.1.10:4040=127.0.0.1:5050");
        GameAssets.Register();
        Engine.RegisterScene(MainScene.Name, MainScene.Build);
        Engine.RegisterScene(TutorialSceneBuilder.Name, TutorialSceneBuilder.Build);
        RegisterScenes();
        VehicleLabScene.Register();
        DevScenes.Register();
    }

    static partial void RegisterScenes();
}
