// The main scene, made in code: the objects and fields the game's code looks up or binds. Each area adds its
// part in its own MainScene.*.cs file; the core (profile, app state machine, home) comes first.
using UnityEngine;

public static partial class MainScene
{
    public const string Name = "Main";

    public static void Build()
    {
        BuildCore();
        BuildCampaign();
        BuildQuickplay();
        BuildGarage();
        BuildAudio();
        BuildDevTools();
        BuildServices();
    }

    static partial void BuildCore();
    static partial void BuildCampaign();
    static partial void BuildQuickplay();
    static partial void BuildGarage();
    static partial void BuildServices();
    static partial void BuildAudio();
    static partial void BuildDevTools();
}
