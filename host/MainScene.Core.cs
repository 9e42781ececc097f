// The main scene's core: the player's objects (LocalPlayerProxy, PlayerProfile, PackResourceManager), the game
// mode selector, the app state machine "AppState" whose children are the screens (splash, EULA overlay, home with
// the mode choice, profile, settings, tutorial, Quickplay), the top bar shown on some screens and the fade overlay.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
    /// <summary>
    /// Shared references assigned by BuildCore. Other builders read them, so BuildCore has to run
    /// before them.
    /// </summary>
    public static LocalPlayerProxy Proxy;
    public static PlayerProfile Profile;
    public static PackResourceManager Packs;
    public static GameModeSelector ModeSelector;
    public static ObjectStateManager AppState;
    public static GameObject Splash, Home, ProfileScreen, Settings, Tutorial, Quickplay, TopBar;
    public static EmblemManager Emblems;
    public static UIAppStateTransition Transition;

    static partial void BuildCore()
    {
        // One Player object holds the pack manager, proxy and profile. The proxy and profile are
        // linked to each other both ways.
        var player = Ui.Obj("Player");
        Packs = player.AddComponent<PackResourceManager>();
        Proxy = player.AddComponent<LocalPlayerProxy>();
        Profile = player.AddComponent<PlayerProfile>();
        Proxy.LocalPlayerProfile = Profile;
        Proxy.PackResManager = Packs;
        Profile.LocalPlayerProx = Proxy;
        ModeSelector = Ui.Obj("GameMode").AddComponent<GameModeSelector>();

        // A null parent places the fade image at the root. Its loading text starts hidden.
        var fade = Ui.Add<Image>("Transition", null);
        Transition = fade.gameObject.AddComponent<UIAppStateTransition>();
        Transition.TransitionImage = fade;
        Transition.TransitionText = Ui.Label("Text", fade.gameObject, "Loading...");
        Transition.TransitionText.gameObject.SetActive(false);
        Transition.LoadSpinner = Ui.Add<RectTransform>("Spinner", fade.gameObject);
        Transition.FadeColor = Color.black;

        var appState = Ui.Obj("AppState");
        // A root TopBar object with an inactive Bar child as its Target. Home and Profile each
        // point an ActivationProxy at this object.
        var topBar = Ui.Obj("TopBar").AddComponent<ActivationMerger>();
        TopBar = Ui.Obj("Bar", topBar.gameObject, false);
        topBar.Target = TopBar;
        Ui.Label("Currency", TopBar).gameObject.AddComponent<CurrencyTracker>();

        AppState = appState.AddComponent<ObjectStateManager>();
        // The mode selector gets the app state machine so it can switch states.
        ModeSelector.AppState = AppState;
        // Each screen is a child of AppState, which makes it a state object.
        Splash = Ui.Obj("Splash", appState);
        var eula = Ui.Obj("EULA", appState);
        Home = Ui.Obj("Home", appState);
        ProfileScreen = Ui.Obj("Profile", appState);
        Settings = Ui.Obj("Settings", appState);
        Tutorial = Ui.Obj("Tutorial", appState);
        Quickplay = Ui.Obj("Quickplay", appState);
        ModeSelector.QuickplayOnline = Quickplay;
        // The app starts on Splash. The TimeoutTransition below moves it to Home after 2 seconds.
        AppState.StartStateObject = Splash;

        Ui.Label("Logo", Splash, "AR kart racing");
        Ui.Add<Image>("FadeIn", Splash).gameObject.AddComponent<ImageFadeIn>();
        var timeout = Splash.AddComponent<TimeoutTransition>();
        timeout.TimeoutDuration = 2f;
        timeout.StateMan = AppState;
        timeout.TargetStateObject = Home;

        // The EULA prompt sits on Home but controls the EULA object, a sibling state under
        // AppState. The accept and decline buttons get no handlers here.
        var prompt = Home.AddComponent<EULAPrompt>();
        prompt.EULAObject = eula;
        Ui.Label("Text", eula, "End-user license agreement: accept it to play.");
        prompt.AcceptButton = Ui.Button("Accept", eula, null, "Accept");
        prompt.DeclineButton = Ui.Button("Decline", eula, null, "Decline");
        prompt.CannotProceedConfirmation = Ui.Obj("CannotProceed", eula, false);
        Ui.Label("Text", prompt.CannotProceedConfirmation, "You cannot play without accepting the EULA.");
        // BackButton means the Android back key also closes this confirmation.
        BackButton("OK", prompt.CannotProceedConfirmation, () => prompt.CannotProceedConfirmation.SetActive(false));

        Home.AddComponent<ActivationProxy>().Target = topBar.gameObject;
        var confirm = Ui.Obj("ModeConfirm", Home, false);
        // CampaignOffline is read at click time, so it only needs to be set by BuildCampaign
        // before the first click.
        Ui.Button("Singleplayer", Home, () => { ModeSelector.SetSingleplayer(); AppState.GotoStateObject(ModeSelector.CampaignOffline); }, "Single player");
        // Online sets the mode and opens the confirmation panel, which holds the shared start
        // button.
        Ui.Button("Multiplayer", Home, () => { ModeSelector.SetMultiplayer(); confirm.SetActive(true); }, "Online");
        ModeSelector.ConfirmText = Ui.Label("ConfirmText", confirm);
        PlaceARStartButton(confirm);
        BackButton("Back", confirm, () => confirm.SetActive(false));
        // The menu button drives HomeScreenButton.Click. Its Profile and Settings children close
        // the menu before switching state.
        var menu = Ui.Button("Menu", Home, null, "Menu");
        menu.gameObject.AddComponent<Animator>();
        var menuButton = menu.gameObject.AddComponent<HomeScreenButton>();
        menu.onClick.AddListener(menuButton.Click);
        Ui.Button("Profile", menu.gameObject, () => { menuButton.Close(); AppState.GotoStateObject(ProfileScreen); }, "Profile");
        Ui.Button("Settings", menu.gameObject, () => { menuButton.Close(); AppState.GotoStateObject(Settings); }, "Settings");

        Emblems = Home.AddComponent<EmblemManager>();
        Emblems.PlayerProxy = Proxy;
        // Every public EmblemManager field whose name starts with Level gets a sprite named after
        // that field.
        foreach (var field in typeof(EmblemManager).GetFields())
            if (field.Name.StartsWith("Level"))
            {
                var sprite = Sprite.Create(null, default, default);
                sprite.name = field.Name;
                field.SetValue(Emblems, sprite);
            }
        Emblems.NewEmblemPromptUI = Ui.Obj("NewEmblem", Home, false);
        Ui.Label("Text", Emblems.NewEmblemPromptUI, "New emblem!");
        Emblems.EmblemPromptEmblemImage = Ui.Add<Image>("Emblem", Emblems.NewEmblemPromptUI);
        var blink = Emblems.EmblemPromptEmblemImage.gameObject.AddComponent<ImageBlinking>();
        blink.ImageToBlink = Emblems.EmblemPromptEmblemImage;
        // The prompt starts inactive, so the blink plays each time the prompt is activated.
        blink.BlinkEffectOnEnable = true;
        Ui.Button("OK", Emblems.NewEmblemPromptUI, () => Emblems.NewEmblemPromptUI.SetActive(false), "OK");

        ProfileScreen.AddComponent<ActivationProxy>().Target = topBar.gameObject;
        // The input field and its PlayerNameSaver share one object; the saver gets the field
        // through GetComponent.
        var name = Ui.Add<TMP_InputField>("Name", ProfileScreen).gameObject.AddComponent<PlayerNameSaver>();
        name.SceneProxy = Proxy;
        name.NameInputField = name.GetComponent<TMP_InputField>();
        name.PlaceholderText = Ui.Label("Placeholder", name.gameObject);
        var level = Ui.Label("Level", ProfileScreen).gameObject.AddComponent<PlayerLevelTracker>();
        level.PlayerProxy = Proxy;
        level.LevelText = level.GetComponent<TextMeshProUGUI>();
        level.BarRect = Ui.Add<RectTransform>("ExpBar", ProfileScreen);
        Ui.Label("Rank", ProfileScreen).gameObject.AddComponent<OnlineRankingTracker>();
        // Creates three labels, each named after its DisplaySetting value and showing that count.
        foreach (var display in new[] { PlayedMatchesUI.DisplaySetting.TotalMatches, PlayedMatchesUI.DisplaySetting.WonMatches, PlayedMatchesUI.DisplaySetting.LostMatches })
        {
            var matches = Ui.Label(display.ToString(), ProfileScreen).gameObject.AddComponent<PlayedMatchesUI>();
            matches.MatchesDisplayText = matches.GetComponent<TextMeshProUGUI>();
            matches.Display = display;
        }
        Ui.Add<Image>("Emblem", ProfileScreen).gameObject.AddComponent<EmblemImageSetter>().EmblemMan = Emblems;
        // GoBack returns to the previous state, not always to Home.
        BackButton("Back", ProfileScreen, AppState.GoBack);

        var steering = Settings.AddComponent<SteeringSaver>();
        steering.PlayerProxy = Proxy;
        // Each button saves its steering mode. Their Images go to the saver.
        steering.JoystickImage = Ui.Button("Joystick", Settings, steering.SaveJoystick, "Joystick").GetComponent<Image>();
        steering.CameraImage = Ui.Button("Camera", Settings, steering.SaveCamera, "Camera aim").GetComponent<Image>();
        steering.TouchImage = Ui.Button("Touch", Settings, steering.SaveTouch, "Touch").GetComponent<Image>();
        BackButton("Back", Settings, AppState.GoBack);

        var tutorialScene = Tutorial.AddComponent<StateScene>();
        tutorialScene.SceneName = TutorialSceneBuilder.Name;
        tutorialScene.Automatic = true;
        // When the tutorial scene has finished loading, the fade clears. This matches the
        // SetToBlack called before entering Tutorial.
        tutorialScene.LoadSceneFinished.AddListener(Transition.FadeToClear);
        // Finishing the tutorial calls Profile.DisableTutorial.
        Tutorial.AddComponent<TutorialProxyInMainScene>().OnFinishedEvent.AddListener(Profile.DisableTutorial);
    }

    // The start button of the place-AR step: a first-time player goes to the tutorial (TutorialCondition), others
    // start the chosen mode; its label says which (PlaceARStartButtonTextChanger).
    public static Button PlaceARStartButton(GameObject parent, string name = "Start")
    {
        // Created with an empty label and no direct handler. Clicks go to
        // TutorialCondition.Evaluate.
        var start = Ui.Button(name, parent, null, "");
        var condition = start.gameObject.AddComponent<TutorialCondition>();
        start.onClick.AddListener(condition.Evaluate);
        // The screen goes black before the switch to Tutorial, and it stays black until that
        // state's scene load fades it to clear.
        condition.OnTutorialEnabled.AddListener(() => { Transition.SetToBlack(); AppState.GotoStateObject(Tutorial); });
        var label = start.transform.Find("Text").gameObject.AddComponent<PlaceARStartButtonTextChanger>();
        label.GameMode = ModeSelector;
        label.TextToChange = label.GetComponent<TextMeshProUGUI>();
        return start;
    }

    // A button that the Android back key clicks too.
    static Button BackButton(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
    {
        // The button's label is the same string as its object name.
        var button = Ui.Button(name, parent, onClick, name);
        button.gameObject.AddComponent<AndroidBack>();
        return button;
    }
}
