// The single-player campaign: the "Campaign" state under AppState (GameModeSelector.CampaignOffline) holding the race
// manager, the track information (bots and rewards per track and difficulty), a vehicle tracker and its own state
// machine: TrackSelect (track list with buy panels, difficulty buttons with the reward text, start), Load, Race (the HUD
// and the cinematic over the cars before the start) and Result (loads the "Results" scene); the home's Singleplayer
// button enters it, its start button goes through SingleplayerTrackSelectCondition (an owned track) and
// TutorialCondition to GameModeSelector.StartActiveGameMode (the place-AR step: MainScene.AR.cs). Also the home's
// daily challenge panel.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using static SingleplayerTrackInformation;

public static partial class MainScene
{
    /// <summary>
    /// Name of the scene that the Result state's StateScene loads. BuildResults builds the objects
    /// of a results screen for that scene.
    /// </summary>
    public const string ResultsScene = "Results";
    /// <summary>
    /// Set once by BuildCampaign so other builders can reach the campaign's race manager; it stays
    /// null until BuildCampaign runs.
    /// </summary>
    public static SingleplayerRaceManager RaceManager;
    /// <summary>
    /// Set by BuildDailyChallenge, which BuildCampaign calls at its end.
    /// </summary>
    public static DailyChallenge Challenge;

    /// <summary>
    /// Reads Proxy, AppState, Home and ModeSelector, which BuildCore assigns, so BuildCore has to
    /// run first. It also indexes GameAssets.Vehicles up to [2] below, so at least three vehicles
    /// are needed.
    /// </summary>
    static partial void BuildCampaign()
    {
        // Parenting under AppState makes the campaign one of the app's state objects. The home's
        // Singleplayer button reaches it through ModeSelector.CampaignOffline, assigned on the
        // next line.
        var campaign = Ui.Obj("Campaign", AppState.gameObject);
        ModeSelector.CampaignOffline = campaign;
        // The first vehicle asset becomes the default skin, so an empty Vehicles list fails here.
        Profile.DefaultSkinID = GameAssets.Vehicles[0].ID;
        var race = RaceManager = campaign.AddComponent<SingleplayerRaceManager>();
        var info = campaign.AddComponent<SingleplayerTrackInformation>();
        var states = campaign.AddComponent<ObjectStateManager>();
        race.ActiveVehicles = campaign.AddComponent<ActiveVehiclesTracker>();
        race.PlayerProxy = Proxy;
        race.TrackInformation = info;
        race.OfflineCampaignStateManager = states;
        race.AppStateManager = AppState;
        race.HomeObject = Home;
        race.PlayerVehiclePrefab = GameAssets.PlayerVehicle;
        race.BotPrefab = GameAssets.BotVehicle;
        // Four colours to hand out to bots. A race here has at most three bots, as the table
        // further down shows.
        race.AIColors = new List<Color> { Color.red, Color.green, Color.blue, Color.yellow };

        var select = Ui.Obj("TrackSelect", campaign).AddComponent<SingleplayerTrackSelection>();
        // TrackSelect is the first state of the campaign's own ObjectStateManager, separate from
        // AppState.
        states.StartStateObject = select.gameObject;
        info.TrackSelection = select;
        select.PlayerProxy = Proxy;
        select.TrackInformation = info;
        select.Scroller = Ui.Obj("Scroller", select.gameObject).AddComponent<RectTransform>();
        select.TrackStoreItemPrefab = StoreItemPrefab();
        select.OwnedBookmark = StandIn.Engine.CreatePrefab("Owned");
        select.NotOwnedBookmark = StandIn.Engine.CreatePrefab("NotOwned");
        select.SideWhitespacePrefab = StandIn.Engine.CreatePrefab("Space");
        select.BuyConfirmation = Ui.Obj("BuyConfirmation", select.gameObject);
        select.ConfirmationText = Ui.Label("Text", select.BuyConfirmation);
        // ConfirmBuy runs before the dialog is hidden, so the purchase happens while the
        // confirmation is still active.
        Ui.Button("Yes", select.BuyConfirmation, () => { select.ConfirmBuy(); select.BuyConfirmation.SetActive(false); }, "Buy");
        Ui.Button("No", select.BuyConfirmation, () => select.BuyConfirmation.SetActive(false), "Cancel");
        select.NotAffordableObject = Ui.Label("NotAffordable", select.gameObject, "Not enough Krystals").gameObject;
        Ui.Button("Ok", select.NotAffordableObject, () => select.NotAffordableObject.SetActive(false), "OK");
        select.ICloudPermissionDeniedObject = Ui.Label("ICloudDenied", select.gameObject, "iCloud permission denied").gameObject;

        // A chained assignment, so the race manager, track information and selection all share
        // this one SingleplayerDifficulty.
        var difficulty = race.Difficulty = info.Difficulty = select.Difficulty = Ui.Obj("Difficulty", select.gameObject).AddComponent<SingleplayerDifficulty>();
        difficulty.PressedButtonColor = Color.cyan;
        // Each lambda reads difficulty.EasyButton (and likewise Normal and Hard) when clicked, not
        // when created. The field is assigned from the same expression before any click can
        // happen.
        difficulty.EasyButton = Ui.Button("Easy", difficulty.gameObject, () => difficulty.SetDifficulty(difficulty.EasyButton), "Easy").gameObject;
        difficulty.NormalButton = Ui.Button("Normal", difficulty.gameObject, () => difficulty.SetDifficulty(difficulty.NormalButton), "Normal").gameObject;
        difficulty.HardButton = Ui.Button("Hard", difficulty.gameObject, () => difficulty.SetDifficulty(difficulty.HardButton), "Hard").gameObject;
        // The same SingleplayerRewards is shared by the selection and the difficulty. Its
        // RewardText shows the reward for the chosen difficulty.
        var rewards = select.Rewards = difficulty.Rewards = Ui.Obj("Rewards", difficulty.gameObject).AddComponent<SingleplayerRewards>();
        rewards.PlayerProxy = Proxy;
        rewards.Difficulty = difficulty;
        rewards.TrackInformation = info;
        rewards.RewardText = Ui.Label("RewardText", rewards.gameObject);
        // Created with no click handler and an empty label. The handler chain is attached below,
        // and the label text comes from PlaceARStartButtonTextChanger.
        var start = Ui.Button("StartButton", select.gameObject, null, "");
        select.PlaceARButtonObject = start.gameObject;
        var condition = start.gameObject.AddComponent<TutorialCondition>();
        var owned = start.gameObject.AddComponent<SingleplayerTrackSelectCondition>();
        // Click chain: owned.Evaluate first. If the track is owned, it calls
        // TutorialCondition.Evaluate. If that reports the tutorial is enabled, AppState moves to
        // Tutorial. If the track is not owned, the start button is hidden instead.
        start.onClick.AddListener(owned.Evaluate);
        // The UnityEvents are created here before listeners are added to them.
        owned.OnTrackOwned = new UnityEngine.Events.UnityEvent();
        owned.OnTrackOwned.AddListener(condition.Evaluate);
        owned.OnTrackNotOwned = new UnityEngine.Events.UnityEvent();
        owned.OnTrackNotOwned.AddListener(() => start.gameObject.SetActive(false));
        // Unlike PlaceARStartButton, this path switches to Tutorial without first calling
        // Transition.SetToBlack.
        condition.OnTutorialEnabled.AddListener(() => AppState.GotoStateObject(Tutorial));
        // Relies on the button holding a child named Text with a TextMeshProUGUI, as the other
        // Find("Text") lookups do.
        var label = start.transform.Find("Text").gameObject.AddComponent<PlaceARStartButtonTextChanger>();
        label.GameMode = ModeSelector;
        label.TextToChange = label.GetComponent<TextMeshProUGUI>();
        BuildAR(start);
        // Returns to Home directly, not through AppState.GoBack. AndroidBack lets the Android back
        // key click it.
        Ui.Button("BackButton", select.gameObject, () => AppState.GotoStateObject(Home), "Back").gameObject.AddComponent<AndroidBack>();

        string[] botNames = { "Rusty", "Blaze", "Nitro" };
        // Builds one TrackSettings per track with three difficulty levels. Level L gets L+1 bots,
        // taking names and vehicles by index 0..L. Its rewards are ExpReward 10+10L and
        // CurrencyReward 5+5L.
        foreach (var track in GameAssets.Tracks)
        {
            var settings = new TrackSettings { TrackDescription = track, DifficultyAndReward = new List<TrackDifficultySettings>() };
            for (int level = 0; level < 3; level++)
            {
                var bots = new List<BotSettings>();
                // Example for level 2: bots Rusty, Blaze and Nitro on Vehicles[0..2],
                // BotDifficulty 2, ExpReward 30, CurrencyReward 15. botNames holds exactly three
                // names, the most any level uses.
                for (int i = 0; i <= level; i++)
                    bots.Add(new BotSettings { Name = botNames[i], Desc = GameAssets.Vehicles[i], BotDifficulty = (SingleplayerDifficulty.Difficulty)level });
                settings.DifficultyAndReward.Add(new TrackDifficultySettings { TrackDifficulty = (SingleplayerDifficulty.Difficulty)level, Bots = bots, ExpReward = 10 + 10 * level, CurrencyReward = 5 + 5 * level });
            }
            info.CampaignTracks.Add(settings);
        }

        // Load, Race and Result are further children of the campaign object, alongside
        // TrackSelect.
        race.LoadObject = Ui.Obj("Load", campaign);
        Ui.Label("Text", race.LoadObject, "Loading track...");
        race.RaceObject = Ui.Obj("Race", campaign);
        BuildRaceHud(race, race.RaceObject);
        var cinematic = Ui.Obj("Cinematic", race.RaceObject).AddComponent<SingleplayerCinematic>();
        cinematic.MainCamera = ARRig.TargetCamera;
        // The cinematic camera is created inactive. The main camera is the AR rig's target camera.
        cinematic.CinematicCamera = Ui.Obj("CinematicCamera", cinematic.gameObject, false).AddComponent<Camera>();
        race.ResultObject = Ui.Obj("Result", campaign);
        // The Result state only loads the Results scene; the screen itself is built in that scene
        // by BuildResults.
        var results = race.ResultObject.AddComponent<StateScene>();
        results.SceneName = ResultsScene;
        results.Automatic = true;

        BuildDailyChallenge();
    }

    static void BuildRaceHud(SingleplayerRaceManager race, GameObject hud)
    {
        // The LapAndPosition component is discarded here because SingleplayerRaceManager has no
        // field for it.
        var (time, _, steering, power) = RaceHud(hud);
        // The same RaceTime component serves as both RaceTime and RacingTime.
        race.RaceTime = race.RacingTime = time;
        race.SteeringUIEnabler = steering;
        // Stored on the shared Proxy, so the last race HUD built sets the PowerUI that the proxy
        // uses.
        Proxy.ActivePowerUI = power;

        // Continue finishes the race. Quit terminates it.
        race.ContinueButtonObject = Ui.Button("ContinueButton", hud, race.FinishRaceWithContinueButton, "Continue").gameObject;
        Ui.Button("QuitButton", hud, race.TerminateRace, "Quit");
    }

    // The race HUD both race screens hold: countdown and times, place and lap, steering (joystick, drive button, the
    // TouchArea behind them that covers the screen and drives while touched) and the power button.
    static (RaceTime, LapAndPosition, SteeringUIEnabler, PowerUI) RaceHud(GameObject hud)
    {
        var time = Ui.Obj("RaceTime", hud).AddComponent<RaceTime>();
        time.PlayerProxy = Proxy;
        time.CountdownText = Ui.Label("Countdown", time.gameObject);
        time.RaceElapsedTimeText = Ui.Label("Elapsed", time.gameObject);
        time.RaceFinishTimeText = Ui.Label("FinishTime", time.gameObject);
        // The countdown text scale goes from 2 to 1.
        time.CountdownTextScaleStart = 2f;
        time.CountdownTextScaleEnd = 1f;

        var lap = Ui.Obj("LapAndPosition", hud).AddComponent<LapAndPosition>();
        lap.SceneProxy = Proxy;
        lap.PositionText = Ui.Label("Position", lap.gameObject);
        lap.LapText = Ui.Label("Lap", lap.gameObject);

        var steering = Ui.Obj("Steering", hud).AddComponent<SteeringUIEnabler>();
        steering.PlayerProxy = Proxy;
        // The joystick starts inactive. Its own RectTransform is the background, and a child named
        // Handle is the moving knob.
        var stick = Ui.Add<Joystick>("Joystick", steering.gameObject, false);
        stick.PlayerProxy = Proxy;
        stick.background = stick.GetComponent<RectTransform>();
        stick.handle = Ui.Obj("Handle", stick.gameObject).AddComponent<RectTransform>();
        steering.JoystickObject = stick.gameObject;
        // The drive button starts inactive. The touch area below is active from the start and
        // sends the same DrivePressed and DriveReleased calls.
        var drive = Ui.Add<EventTrigger>("DriveButton", steering.gameObject, false);
        drive.triggers.Add(Trigger(EventTriggerType.PointerDown, Proxy.DrivePressed));
        drive.triggers.Add(Trigger(EventTriggerType.PointerUp, Proxy.DriveReleased));
        steering.DriveButtonObject = drive.gameObject;
        var touchArea = Ui.Add<EventTrigger>("TouchArea", steering.gameObject);
        touchArea.triggers.Add(Trigger(EventTriggerType.PointerDown, Proxy.DrivePressed));
        touchArea.triggers.Add(Trigger(EventTriggerType.PointerUp, Proxy.DriveReleased));

        var power = Ui.Obj("Power", hud).AddComponent<PowerUI>();
        power.PlayerProxy = Proxy;
        power.CrystalBar = Ui.Obj("CrystalBar", power.gameObject).AddComponent<RectTransform>();
        // The power button is an EventTrigger with an Image added to it. The same object doubles
        // as PowerAvailableObject, and the Charging label is the unavailable state.
        power.PowerButton = Ui.Add<EventTrigger>("PowerButton", power.gameObject);
        power.PowerButton.gameObject.AddComponent<Image>();
        power.PowerAvailableObject = power.PowerButton.gameObject;
        power.NonAvailableObject = Ui.Label("Charging", power.gameObject, "Charging").gameObject;
        return (time, lap, steering, power);
    }

    /// <summary>
    /// Wraps a parameterless action as an EventTrigger entry that ignores the BaseEventData
    /// argument.
    /// </summary>
    static EventTrigger.Entry Trigger(EventTriggerType id, UnityEngine.Events.UnityAction action)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddListener(_ => action());
        return entry;
    }

    /// <summary>
    /// A prefab template for one track entry in the selection's scroller. SelectButton gets no
    /// handler here, and the price label is a child of the buy button.
    /// </summary>
    static GameObject StoreItemPrefab() => StandIn.Engine.CreatePrefab("TrackItem", go =>
    {
        var item = go.AddComponent<StoreItemUI>();
        item.BackgroundPanel = go.AddComponent<Image>();
        item.NameText = Ui.Label("Name", go);
        item.Thumbnail = Ui.Add<Image>("Thumbnail", go);
        item.ThumbnailColor = Ui.Add<Image>("ThumbnailColor", go);
        item.SelectButton = Ui.Button("Select", go, null, "Select");
        item.BuyButton = Ui.Button("Buy", go);
        item.BuyText = Ui.Label("Price", item.BuyButton.gameObject);
        item.VehicleStatsObject = Ui.Obj("Stats", go);
    });

    // The home's daily challenge panel; the challenge itself lives on an always active object (the results find it).
    static void BuildDailyChallenge()
    {
        // Ui.Obj gets no parent here, so the challenge sits at the root rather than under Home.
        // Only its panel below lives on Home.
        var challenge = Challenge = Ui.Obj("DailyChallenge").AddComponent<DailyChallenge>();
        challenge.PlayerProxy = Proxy;
        // Two challenge kinds: win three races for 20 Krystals and 50 exp, or play eight for 15
        // Krystals and 40 exp.
        challenge.Challenges = new List<DailyChallenge.ChallengeSettings>
        {
            new DailyChallenge.ChallengeSettings { Challenge = DailyChallenge.ChallangeTypes.Win3OnlineOrOfflineMatch, Description = "Win 3 races", KrystalReward = 20, ExpReward = 50 },
            new DailyChallenge.ChallengeSettings { Challenge = DailyChallenge.ChallangeTypes.Play8Games, Description = "Play 8 races", KrystalReward = 15, ExpReward = 40 },
        };
        // The panel starts inactive and opens only through the ChallengeButton.
        var panel = Ui.Obj("Challenge", Home, false);
        challenge.ChallengeDescriptionText = Ui.Label("Description", panel);
        challenge.StartedTextObject = Ui.Label("Started", panel, "Started").gameObject;
        challenge.ProgressText = Ui.Label("Progress", panel);
        challenge.NoChallengeAvailableObject = Ui.Label("NoChallenge", panel, "No challenge available today").gameObject;
        challenge.RewardTextObject = Ui.Obj("Reward", panel);
        challenge.KrystalRewardText = Ui.Label("Krystals", challenge.RewardTextObject);
        challenge.ExpRewardText = Ui.Label("Exp", challenge.RewardTextObject);
        challenge.StartButton = Ui.Button("StartButton", panel, challenge.StartChallenge, "Start");
        challenge.StartText = challenge.StartButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        Ui.Button("CloseButton", panel, () => panel.SetActive(false), "Close");
        // The panel is activated before RefreshChallenges runs, so the refresh updates visible
        // texts.
        Ui.Button("ChallengeButton", Home, () => { panel.SetActive(true); challenge.RefreshChallenges(); }, "Daily challenge");
    }

    // The results screen, a scene the Result state loads (a fresh screen each race).
    public static void BuildResults()
    {
        var root = Ui.Obj("Results");
        // A 12 by 1 by 4 box with its centre at y = -0.5, so its top face lies at y = 0 under the
        // places.
        var podium = Ui.Obj("Podium", root).AddComponent<BoxCollider>();
        podium.center = new Vector3(0f, -0.5f, 0f);
        podium.size = new Vector3(12f, 1f, 4f);
        var results = root.AddComponent<RaceResults>();
        results.PlayerVehiclePrefab = GameAssets.DisplayVehicle;
        results.ResultSlots = new RaceResults.ResultSlot[4];
        for (int i = 0; i < 4; i++)
        {
            var place = Ui.Obj("Place" + (i + 1), root);
            // Places sit at x = 3i - 4.5, giving -4.5, -1.5, 1.5 and 4.5. They are 3 apart,
            // centred on 0, within the podium's ±6, and 0.3 above its top.
            place.transform.position = new Vector3(3f * i - 4.5f, 0.3f, 0f);
            results.ResultSlots[i] = new RaceResults.ResultSlot
            {
                PlacementNumberObject = Ui.Label("Number", place, (i + 1).ToString()).gameObject,
                PlayerNameText = Ui.Add<TextMeshPro>("Name", place),
                TimeText = Ui.Add<TextMeshPro>("Time", place),
                VehicleTransform = Ui.Obj("Vehicle", place).transform,
            };
        }
        var gain = results.ExpAndCurrencyGain = Ui.Obj("Gain", root).AddComponent<ExpAndCurrencyGainUI>();
        gain.CurrencyGainedText = Ui.Label("CurrencyGained", gain.gameObject);
        gain.CurrencyGainedText.gameObject.AddComponent<Animator>();
        gain.CurrencyText = Ui.Label("Currency", gain.gameObject);
        gain.ExpGainedText = Ui.Label("ExpGained", gain.gameObject);
        gain.ExpGainedText.gameObject.AddComponent<Animator>();
        gain.LevelText = Ui.Label("Level", gain.gameObject);
        gain.BarRect = Ui.Obj("ExpBar", gain.gameObject).AddComponent<RectTransform>();
        var daily = Ui.Obj("Challenge", root).AddComponent<ResultScreenDailyChallenges>();
        daily.ExpAndCurrancyGain = gain;
        daily.ProgressPanelAnimator = daily.gameObject.AddComponent<Animator>();
        daily.Description_Text = Ui.Label("Description", daily.gameObject);
        daily.Progress_Text = Ui.Label("Progress", daily.gameObject);
        // Online: the rank change by place (row) and slot count (column); continuing leaves the match.
        results.PlacementIndex = new List<RaceResults.RankNumbers>();
        // Each inner array becomes one RankNumbers. For example, the first row gives +10, +15, +20
        // or +25 depending on the column, and the last row gives -20, -20, -20 or -10.
        foreach (var row in new[] { new[] { 10, 15, 20, 25 }, new[] { -10, -10, 5, 10 }, new[] { -15, -15, -10, 0 }, new[] { -20, -20, -20, -10 } })
            results.PlacementIndex.Add(new RaceResults.RankNumbers { PlayerCount = new List<int>(row) });
        // With an active, enabled network manager, Continue signals a return home through it.
        // Otherwise it switches AppState to Home directly.
        Ui.Button("ContinueButton", root, () => { if (Proxy.NetMan.isActiveAndEnabled) Proxy.NetMan.SignalReturnHome(); else AppState.GotoStateObject(Home); }, "Continue");
    }
}
