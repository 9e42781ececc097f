// The scenes besides the main one in Unity's build settings: the track scenes (TrackDesc.SceneName) and the results screen.
using StandIn;

public static partial class HostSetup
{
    static partial void RegisterScenes()
    {
        Engine.RegisterScene("TrackDesert", () => TrackScenes.Build(12f, 6f));
        Engine.RegisterScene("TrackHarbour", () => TrackScenes.Build(16f, 8f));
        Engine.RegisterScene(MainScene.ResultsScene, MainScene.BuildResults);
    }
}
