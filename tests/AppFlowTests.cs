/*
 * Walks the app's screens with the host's commands and checks state names, shown text and saved
 * preferences. It covers splash and EULA, the first-run tutorial, mode choice, the profile name
 * and level, steering mode, the back key and track preference order. Each test builds its own
 * host, most through Started, which passes the splash and accepts the EULA. Restart gives a new
 * host whose saved choices carry over, which the EULA, name and steering checks rely on, so the
 * returned host must replace the old one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AppFlowTests
{
    /// <summary>
    /// Waits out the 2.5 s splash and accepts the EULA, leaving the app on Home.
    /// </summary>
    static TestHost Started()
    {
        var h = new TestHost();
        h.Run("wait 2.5", "click AppState/EULA/Accept");
        return h;
    }

    [Fact]
    public void SplashLeadsToTheEulaUntilItIsAcceptedThenHome()
    {
        var h = new TestHost();
        Assert.Equal("Splash", MainScene.AppState.CurStateName);
        // The EULA is shown over Home: after the splash the state is already Home while the EULA
        // object is still listed.
        Assert.Contains("EULA", h.Run("wait 2.5", "show AppState"));
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        Assert.Contains("You cannot play", h.Run("click AppState/EULA/Decline", "show AppState/EULA/CannotProceed"));
        // Escape closes the cannot-proceed notice without accepting, so the next start still shows
        // the EULA to accept.
        h.Run("key Escape");
        Assert.Null(GameObject.Find("AppState/EULA/CannotProceed"));
        h = h.Restart();
        h.Run("wait 2.5", "click AppState/EULA/Accept");
        Assert.Null(GameObject.Find("AppState/EULA"));
        // Acceptance is kept across restarts, so the third start shows no EULA.
        h = h.Restart();
        Assert.DoesNotContain("EULA", h.Run("wait 2.5", "show AppState"));
    }

    [Fact]
    public void FirstStartRunsTheTutorialSceneThenTheChosenMode()
    {
        var h = Started();
        // With the tutorial still pending, the confirm text names the chosen mode, but its button
        // starts the tutorial first.
        Assert.Contains("ConfirmText \"Search for game\"", h.Run("click AppState/Home/Multiplayer", "show AppState/Home/ModeConfirm"));
        Assert.Contains("\"Start tutorial\"", h.Run("show AppState/Home/ModeConfirm/Start"));
        Assert.Contains("Finish", h.Run("click AppState/Home/ModeConfirm/Start", "wait 0.5", "show TutorialScene"));
        Assert.Equal("Tutorial", MainScene.AppState.CurStateName);
        // Run from the app, the tutorial scene has no standalone object and its player vehicle is
        // active.
        Assert.Null(GameObject.Find("TutorialScene/Standalone"));
        Assert.True(GameObject.Find("TutorialScene/PlayerVehicle").activeSelf);
        // Finishing saves tutorial progress 1, goes on to the chosen Quickplay, unloads the
        // tutorial scene and leaves the transition image fully transparent.
        h.Run("wait 1.5", "click TutorialScene/Finish", "wait 0.5");
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialProgress"));
        Assert.Equal("Quickplay", MainScene.AppState.CurStateName);
        Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(TutorialSceneBuilder.Name).IsValid());
        Assert.Equal(0f, GameObject.Find("Transition").GetComponent<Image>().color.a);
    }

    [Fact]
    public void ModeChoiceStartsQuickplayOrTheCampaignRaceOnceTheTutorialIsDone()
    {
        var h = Started();
        MainScene.Profile.DisableTutorial();
        // Once the tutorial is done, the start button carries the mode's own text and starts
        // Quickplay directly.
        Assert.Contains("Text \"Search for game\"", h.Run("click AppState/Home/Multiplayer", "show AppState/Home/ModeConfirm/Start"));
        h.Run("click AppState/Home/ModeConfirm/Start");
        Assert.Equal("Quickplay", MainScene.AppState.CurStateName);
        MainScene.AppState.GoBack();
        h.Run("click AppState/Home/Singleplayer");
        Assert.Equal("Start game", MainScene.ModeSelector.ConfirmText.text);
        // Singleplayer goes to the offline campaign state, and picking a track and starting loads
        // the desert track scene.
        Assert.Equal(MainScene.ModeSelector.CampaignOffline.name, MainScene.AppState.CurStateName);
        h.Run("click AppState/Campaign/TrackSelect/Scroller/TrackItem(Clone)/Select", "click AppState/Campaign/TrackSelect/StartButton", "wait 0.5");
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("TrackDesert").IsValid());
    }

    [Fact]
    public void StateSceneWithAnUnknownSceneStaysUnloaded()
    {
        Started();
        var state = MainScene.Tutorial.GetComponent<StateScene>();
        // The scene name is set before the state is entered, and the unknown name must leave the
        // state scene NotLoaded.
        state.SceneName = "Nowhere";
        MainScene.AppState.GotoStateObject(MainScene.Tutorial);
        Assert.Equal(StateScene.States.NotLoaded, state.m_state);
    }

    [Fact]
    public void ProfileShowsThePlayerAndKeepsANewNameAcrossRestarts()
    {
        var h = Started();
        // A first start owns the desert track and the roadster only; unowned items have no saved
        // string.
        Assert.Equal("Owned", PlayerPrefs.GetString("track-desert"));
        Assert.Equal("Owned", PlayerPrefs.GetString("vehicle-roadster"));
        Assert.Equal("", PlayerPrefs.GetString("track-harbour") + PlayerPrefs.GetString("vehicle-buggy"));
        MainScene.Profile.Exp = 550;
        MainScene.Profile.Currency = 42;
        MainScene.Profile.MatchesWon = 3;
        MainScene.Profile.MatchesLost = 2;
        string screen = h.Run("click AppState/Home/Menu/Profile", "type AppState/Profile/Name Zed", "show AppState/Profile", "show TopBar");
        // Expected values: 550 exp is level 5, total matches is won plus lost (3 + 2 = 5), and the
        // rank stays at 1000.
        foreach (var line in new[] { "Name [Zed]", "Level \"5\"", "Rank \"1000\"", "TotalMatches \"5\"", "WonMatches \"3\"", "LostMatches \"2\"", "Currency \"42\"" })
            Assert.Contains(line, screen);
        // The exp bar's width is expected to be 55 for 550 exp.
        Assert.Equal(55f, GameObject.Find("AppState/Profile/ExpBar").GetComponent<RectTransform>().sizeDelta.x, 3);
        h = h.Restart();
        // After a restart the new name shows as the name field's placeholder.
        Assert.Contains("Placeholder \"Zed\"", h.Run("wait 2.5", "click AppState/Home/Menu/Profile", "show AppState/Profile"));
    }

    [Fact]
    public void NameRefusesSpacesAndOverlongNamesAndKeepsTheOldOneWhenEmptied()
    {
        var h = Started();
        h.Run("click AppState/Home/Menu/Profile", "type AppState/Profile/Name Max Power");
        // Spaces are dropped from a typed name.
        Assert.Equal("MaxPower", MainScene.Profile.playerName);
        h.Run("type AppState/Profile/Name SixteenLetterNam");
        // A 16-letter name is cut to its first 15 letters.
        Assert.Equal("SixteenLetterNa", MainScene.Profile.playerName);
        // Typing an empty name leaves the saved one unchanged, and the field shows it again.
        Assert.Contains("Name [SixteenLetterNa]", h.Run("type AppState/Profile/Name ", "show AppState/Profile"));
        Assert.Equal("SixteenLetterNa", MainScene.Profile.playerName);
    }

    [Fact]
    public void LevelComesFromExpAndANewEmblemEveryFiveLevels()
    {
        var h = Started();
        // A started profile has 100 exp, which is level 1; 1099 exp is level 10.
        Assert.Equal(100, MainScene.Profile.Exp);
        Assert.Equal(1, MainScene.Profile.Level);
        MainScene.Profile.Exp = 1099;
        Assert.Equal(10, MainScene.Profile.Level);
        // The prompt is checked after a round trip through Settings back to Home, and it offers
        // the level 10 emblem just reached.
        string prompt = h.Run("click AppState/Home/Menu/Settings", "click AppState/Settings/Back", "show AppState/Home/NewEmblem");
        Assert.Contains("Emblem <Level10Emblem>", prompt);
        Assert.Contains("Emblem <Level10Emblem>", h.Run("click AppState/Home/NewEmblem/OK", "click AppState/Home/Menu/Profile", "show AppState/Profile"));
        h.Run("click AppState/Profile/Back");
        // Confirming the prompt shows the emblem on the profile, and the prompt does not come
        // back.
        Assert.Null(GameObject.Find("AppState/Home/NewEmblem"));
        // These four levels pin down GetLevelEmblem's answers: only 125 is expected true.
        Assert.False(MainScene.Profile.GetLevelEmblem(5));
        Assert.False(MainScene.Profile.GetLevelEmblem(11));
        Assert.True(MainScene.Profile.GetLevelEmblem(125));
        Assert.False(MainScene.Profile.GetLevelEmblem(130));
    }

    [Fact]
    public void SteeringModeIsSavedAndShown()
    {
        var h = Started();
        // Joystick is the default steering. Choosing Camera saves CameraAim, which still shows
        // tinted after a restart.
        Assert.Contains("Joystick (tinted)", h.Run("click AppState/Home/Menu/Settings", "show AppState/Settings"));
        Assert.Contains("Camera (tinted)", h.Run("click AppState/Settings/Camera", "show AppState/Settings"));
        Assert.Equal("CameraAim", MainScene.Profile.DriveMode);
        h = h.Restart();
        Assert.Contains("Camera (tinted)", h.Run("wait 2.5", "click AppState/Home/Menu/Settings", "show AppState/Settings"));
        // Under Unity's rules a component added to an active object is enabled at once. Keeping
        // the object inactive makes the first enable come after both target objects are set.
        var ui = new GameObject("Steering");
        ui.SetActive(false);
        var enabler = ui.AddComponent<SteeringUIEnabler>();
        enabler.JoystickObject = new GameObject("Joystick");
        enabler.DriveButtonObject = new GameObject("Drive");
        // Each case gives which target is on once the object is enabled: Joystick turns on the
        // joystick, CameraAim the drive button, and Touch neither. Disabling turns both off.
        foreach (var (mode, joystick, drive) in new[] { ("Joystick", true, false), ("CameraAim", false, true), ("Touch", false, false) })
        {
            MainScene.Profile.DriveMode = mode;
            ui.SetActive(true);
            Assert.Equal((joystick, drive), (enabler.JoystickObject.activeSelf, enabler.DriveButtonObject.activeSelf));
            ui.SetActive(false);
            Assert.False(enabler.JoystickObject.activeSelf || enabler.DriveButtonObject.activeSelf);
        }
    }

    [Fact]
    public void BackKeyClicksTheScreensBackButtonAndTheMenuOpensAndCloses()
    {
        var h = Started();
        // Clicking the menu toggles it open and shut.
        Assert.Contains("Menu (open)", h.Run("click AppState/Home/Menu", "show AppState/Home"));
        Assert.DoesNotContain("(open)", h.Run("click AppState/Home/Menu", "show AppState/Home"));
        h.Run("click AppState/Home/Menu", "click AppState/Home/Menu/Settings");
        Assert.Equal("Settings", MainScene.AppState.CurStateName);
        // Escape acts as the back button: Settings returns to Home with the menu closed.
        h.Run("key Escape");
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        Assert.DoesNotContain("(open)", h.Run("show AppState/Home"));
        for (int i = 0; i < 4; i++) MainScene.AppState.GoBack();   // past the first state
        MainScene.AppState.GotoState("Home");
        // Escape on Home with the mode confirm open closes the confirm and stays on Home.
        h.Run("click AppState/Home/Multiplayer", "key Escape");
        Assert.Null(GameObject.Find("AppState/Home/ModeConfirm"));
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        foreach (var screen in new[] { "Garage", "Tracks", "Krystals" })
        {
            // The shop menu is opened only when it is not already there, so each shop screen is
            // reached from an open menu.
            if (Commands.Find("AppState/Home/ShopMenu") == null) h.Run("click AppState/Home/ShopButton");
            h.Run("click AppState/Home/ShopMenu/" + screen + "Button");
            Assert.Equal(screen, MainScene.AppState.CurStateName);
            h.Run("key Escape");
            Assert.Equal("Home", MainScene.AppState.CurStateName);
        }
        MainScene.Profile.DisableTutorial();
        h.Run("click AppState/Home/Singleplayer");
        // Campaign is reached directly because the tutorial is disabled, and Escape returns from
        // it to Home.
        Assert.Equal("Campaign", MainScene.AppState.CurStateName);
        h.Run("key Escape");
        Assert.Equal("Home", MainScene.AppState.CurStateName);
    }

    [Fact]
    public void TrackPreferencesFavourRecentlyOwnedTracks()
    {
        Started();
        // Harbour is marked owned from the same day one year back, stored as separate year, month
        // and day prefs.
        var year = DateTime.Now.Year - 1;
        PlayerPrefs.SetString("track-harbour", "Owned");
        PlayerPrefs.SetInt("track-harbourYearBought", year);
        PlayerPrefs.SetInt("track-harbourMonthBought", DateTime.Now.Month);
        PlayerPrefs.SetInt("track-harbourDayBought", DateTime.Now.Day);
        // Desert, owned since the first start, is expected first with preference 367, then harbour
        // with 367/366.
        var prefs = MainScene.Profile.GetTrackPreferences();
        Assert.Equal(new[] { "track-desert", "track-harbour" }, prefs.ConvertAll(p => p.TrackID));
        Assert.Equal(367f, prefs[0].Preference, 3);
        Assert.Equal(367f / 366f, prefs[1].Preference, 3);
    }
}
