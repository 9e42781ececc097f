// What Unity's build settings and Resources folders hold: the registered assets and scenes.
using StandIn;

public static partial class HostSetup
{
    public static void Register()
    {
        GameAssets.Register();
        Engine.RegisterScene(MainScene.Name, MainScene.Build);
        Engine.RegisterScene(TutorialSceneBuilder.Name, TutorialSceneBuilder.Build);
        RegisterScenes();
        VehicleLabScene.Register();
        DevScenes.Register();
    }

    static partial void RegisterScenes();
}
