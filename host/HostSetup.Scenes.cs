// The scenes besides the main one in Unity's build settings: the track scenes (TrackDesc.SceneName) and the results screen.
using StandIn;
using UnityEngine;

public static partial class HostSetup
{
    static partial void RegisterScenes()
    {
        Engine.RegisterScene("TrackDesert", () => TrackScenes.Build(12f, 6f));
        Engine.RegisterScene("TrackHarbour", () =>
        {
            TrackScenes.Build(16f, 8f);
            TrackScenes.SpeakerJump(new Vector3(8f, 0.5f, 8f));
        });
        Engine.RegisterScene(MainScene.ResultsScene, MainScene.BuildResults);
    }
}
