// The main scene's core: the player's objects (LocalPlayerProxy, PlayerProfile, PackResourceManager), the game
// mode selector and the app state machine "AppState" whose children are the screens.
using UnityEngine;

public static partial class MainScene
{
    public static LocalPlayerProxy Proxy;
    public static PlayerProfile Profile;
    public static PackResourceManager Packs;
    public static GameModeSelector ModeSelector;
    public static ObjectStateManager AppState;
    public static GameObject Splash, Home;

    static partial void BuildCore()
    {
        var player = Ui.Obj("Player");
        Packs = player.AddComponent<PackResourceManager>();
        Proxy = player.AddComponent<LocalPlayerProxy>();
        Profile = player.AddComponent<PlayerProfile>();
        Proxy.LocalPlayerProfile = Profile;
        Proxy.PackResManager = Packs;
        Profile.LocalPlayerProx = Proxy;

        var appState = Ui.Obj("AppState");
        AppState = appState.AddComponent<ObjectStateManager>();
        Splash = Ui.Obj("Splash", appState);
        Home = Ui.Obj("Home", appState);
        AppState.StartStateObject = Splash;
        var timeout = Splash.AddComponent<TimeoutTransition>();
        timeout.TimeoutDuration = 2f;
        timeout.StateMan = AppState;
        timeout.TargetStateObject = Home;

        ModeSelector = Ui.Obj("GameMode").AddComponent<GameModeSelector>();
        ModeSelector.AppState = AppState;
        ModeSelector.ConfirmText = Ui.Label("ConfirmText", Home);
    }
}
