/*
 * Drives the single-player campaign end to end through TestHost command scripts. It covers track
 * selection, buying and difficulty unlocking, the race HUD in each drive mode, checkpoint and lap
 * counting, results and rewards, quitting, the daily challenge and the arcade score board. Each
 * test gets a host from Campaign(), works the UI by object path with commands such as click, show,
 * wait, drag and touch, and then checks the returned text dump or the live scene objects. Profile
 * values set directly on P take effect before the next command reads them.
 */
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestHost;

public class CampaignTests
{
    /// <summary>
    /// Item is the first cloned entry in the track scroller; appending [1] reaches the second
    /// entry, as the purchase steps below do.
    /// </summary>
    const string Sel = TrackSelect, Item = Sel + "/Scroller/TrackItem(Clone)", Hud = "AppState/Campaign/Race", Stick = Hud + "/Steering/Joystick";
    /// <summary>
    /// A script of host commands that drives one full lap with the joystick; the tests run slices
    /// of it through Skip and Take to stop partway.
    /// </summary>
    static readonly string[] Lap = TestHost.Lap(Stick);
    /// <summary>
    /// These properties are evaluated again on every access, so they always read the objects of the
    /// current run, including cars spawned after the test began.
    /// </summary>
    static PlayerProfile P => MainScene.Profile;
    static GameObject Player => MainScene.Proxy.LocalVehicle;
    static GameObject[] Bots => Object.FindObjectsOfType<AIControl>().Select(a => a.gameObject).ToArray();
    /// <summary>
    /// A scene that is not loaded gives an invalid handle, so this is false both before the track
    /// loads and after it is unloaded.
    /// </summary>
    static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

    /// <summary>
    /// The default wait of 5.2 s reaches past the countdown, so the race is live when the HUD dump
    /// is returned; a shorter wait, such as 1.2 s, leaves the countdown still showing.
    /// </summary>
    static string Start(TestHost h, float wait = 5.2f)
    {
        h.StartDesert(wait);
        return h.Run("show " + Hud);
    }

    /// <summary>
    /// The first track is owned, the second costs 150 Krystals, and completing a difficulty unlocks
    /// the next one and raises the reward shown.
    /// </summary>
    [Fact]
    public void PicksOwnedTracksBuysOthersWithKrystalsAndUnlocksDifficultiesByCompletion()
    {
        var h = Campaign();
        Has(h.Run("click " + Item + "/Select", "show " + Sel), "Price \"150\"", "Easy (tinted)", "Normal (disabled)", "RewardText \"10 Exp\n5 Krystals\"");
        // 100 is below the price of 150, so Buy opens the NotAffordable dialog instead of the
        // confirmation.
        P.Currency = 100;
        Has(h.Run("click " + Item + "[1]/Buy", "show " + Sel), "NotAffordable");
        // With 200 the purchase goes through and leaves 200 - 150 = 50, and the track's
        // PlayerPrefs key is set to Owned.
        P.Currency = 200;
        Has(h.Run("click " + Sel + "/NotAffordable/Ok", "click " + Item + "[1]/Select", "show " + Sel + "/BuyConfirmation"), "\"Buy Track for 150 Krystals\"");
        h.Run("click " + Sel + "/BuyConfirmation/Yes");
        Assert.Equal((50, "Owned"), (P.Currency, PlayerPrefs.GetString("track-harbour")));

        // With Easy completed, the selection moves to Normal and disables Hard, and Normal's
        // reward is double Easy's: 20 Exp and 10 Krystals instead of 10 and 5.
        P.SetTrackWithDifficultyCompleted("track-harbour", SingleplayerDifficulty.Difficulty.Easy);
        Has(h.Run("click " + Item + "/Select", "show " + Sel + "/Difficulty"), "Normal (tinted)", "Hard (disabled)", "\"20 Exp\n10 Krystals\"");
        Assert.Equal("Harbour Run", MainScene.RaceManager.TrackInformation.CurrentSelectedDesc.DisplayName);
        // A difficulty that has already been completed shows Completed in place of its reward.
        Has(h.Run("click " + Sel + "/Difficulty/Easy", "show " + Sel + "/Difficulty"), "RewardText \"Completed\"");
    }

    [Fact]
    public void RaceCountsDownDrivesTheJoystickAndBotsAndFinishesTheFirstOverTheLastFinish()
    {
        var h = Campaign();
        // After only 1.2 s of the 5.2 s countdown the HUD still shows 4, and the track has a
        // single lap.
        Has(Start(h, 1.2f), "Countdown \"4\"", "Lap \"Lap 1/1\"");
        var spawn = Player.transform.position;
        // 1.2 + 3.6 = 4.8 s is still inside the countdown, so full joystick input must leave the
        // car within 0.05 of its spawn.
        h.Run("down " + Stick, "drag " + Stick + " 100 0", "wait 3.6");
        Assert.True((Player.transform.position - spawn).magnitude < 0.05f);

        // The aim line fits the joystick; the indicators follow the car and its next checkpoint (the second gate).
        var car = h.Run(Lap.Skip(3).Take(2).Prepend("wait 1.5").Append("show " + Player.name).ToArray());
        Has(car, "AimLine\n    Marker\n      Tip\n      JoystickArrow\n");
        Assert.DoesNotContain("Crosshair", car);
        Assert.Equal((Player.transform, "Checkpoint1"), (MainScene.Proxy.LocalVehicleIndicator.ObjectToTrack, MainScene.Proxy.LocalCheckpointIndicator.ObjectToTrack.name));

        // The rest of the lap script crosses the finish; after that the aim line and the joystick
        // are gone and the results widgets appear on the HUD.
        var hud = h.Run(Lap.Skip(5).Append("show " + Hud).ToArray());
        Assert.DoesNotContain("AimLine", h.Run("show " + Player.name));
        Assert.True(Player.GetComponent<VehicleLapProgress>().FinishedRace);
        Has(hud, "Position \"1st\"", "FinishTime", "ContinueButton");
        Assert.DoesNotContain("Joystick", hud);
        var bot = Bots[0].GetComponent<VehicleLapProgress>();
        // The bot has not finished, but it has passed at least its first checkpoint, which shows
        // that it was racing while the player drove.
        Assert.Equal(2, bot.CurrentRacePosition);
        Assert.True(bot.ActiveCheckpointIndex > 1);
    }

    [Fact]
    public void DriveButtonDrivesAlongTheCameraAim()
    {
        var h = Campaign();
        // In CameraAim mode the HUD has a drive button instead of the joystick.
        P.DriveMode = "CameraAim";
        Assert.DoesNotContain("Joystick", Start(h));
        float before = Player.transform.position.magnitude;
        h.Run("down " + Hud + "/Steering/DriveButton", "wait 1", "up " + Hud + "/Steering/DriveButton");
        // Holding the button for one second must bring the car more than 3 units closer to the
        // world origin; once the button is up, Drive is false again.
        Assert.True(Player.transform.position.magnitude < before - 3f);
        Assert.False(Player.GetComponent<VehicleDrive>().Drive);

        // A bot with its path already set finds the path's nodes; the gates are listed once after the manager is enabled again.
        var ai = Bots[0].GetComponent<AIControl>();
        ai.primaryNodes.Clear();
        ai.PrepareTrack();
        Assert.NotEmpty(ai.primaryNodes);
        var gates = Object.FindObjectOfType<CheckpointManager>();
        int count = gates.Checkpoints.Count;
        // Turning the manager off and on again must not append the gates a second time, so the
        // count stays the same.
        gates.enabled = false;
        gates.enabled = true;
        Assert.Equal(count, gates.Checkpoints.Count);
    }

    [Fact]
    public void TouchModeDrivesTowardTheTouchedPointsAndTheWallStopsTheCar()
    {
        var h = Campaign();
        // In Touch mode the car steers toward the touched screen point for as long as the touch
        // lasts.
        P.DriveMode = "Touch";
        Start(h);
        int walls = 0;
        // Counts the car's wall hits, so the check below can require exactly one, with the car
        // held short of z = -21.
        Player.GetComponent<VehicleCollision>().Wall.OnEnter.AddListener(() => walls++);
        h.Run("touch begin 451 320", "touch move 451 320", "wait 2.5");
        Assert.True(walls == 1 && Player.transform.position.z > -21f, Player.transform.position.ToString());
        // Touch steering shows a crosshair placed in the scene and a line to it, which joystick
        // mode does not.
        Has(h.Run("show " + Player.name + "/AimLine"), "Crosshair\n    InScene\n  Line\n");
        // The touch points lead the car around the course, and the final wait carries it over the
        // finish; ending the touch stops driving.
        h.Run("touch move 1035 834", "wait 2", "touch move 790 1200", "wait 1.5", "touch move 75 1066", "wait 2.9",
            "touch move 230 651", "wait 1.6", "touch move 1035 834", "wait 3", "touch end");
        Assert.True(Player.GetComponent<VehicleLapProgress>().FinishedRace, Player.transform.position.ToString());
        Assert.False(Player.GetComponent<VehicleDrive>().Drive);
    }

    [Fact]
    public void ResultsShowPlacesAndTimesAwardTheWinnerAndContinueHome()
    {
        // The argument marks one difficulty as completed, so the selection starts Normal, which
        // has two bots and the larger reward.
        var h = Campaign(1); // Easy done: the selection picks Normal (two bots)
        int currency = P.Currency, exp = P.Exp;
        Start(h);
        h.Run(Lap);
        // Continue a second after the finish: the bots are finished then, once each, though one coasts over the line after.
        var results = h.Run("wait 0.3", "click " + Hud + "/ContinueButton", "wait 2.6", "show Results");
        // With one player and two bots the board fills places 2 and 3 and no fourth place.
        Has(results, "Name \"" + P.playerName + "\"", "Place2\n    Number \"2\"", "Place3\n    Number \"3\"");
        // The bot must be listed exactly once, even though a finish can be reported again as it
        // coasts over the line.
        Assert.Single(Regex.Matches(results, "Name \"Rusty\""));
        Assert.DoesNotContain("Place4\n    Number", results);
        Assert.False(Loaded("TrackDesert"));
        // A Normal win pays 10 currency and 20 exp and is counted as won, not lost.
        Assert.Equal((currency + 10, exp + 20, 1, 0), (P.Currency, P.Exp, P.MatchesWon, P.MatchesLost));
        Assert.True(P.GetTrackWithDifficultyCompleted("track-desert", "Normal"));
        // The gain panel counts up over time: two seconds in it shows the +10 gained, and two
        // seconds later the new total.
        Has(h.Run("wait 2", "show Results/Gain"), "CurrencyGained \"+10\"");
        Has(h.Run("wait 2", "show Results/Gain"), "Currency \"" + (currency + 10) + "\"");

        // Continuing from the results goes Home and unloads the results scene.
        h.Run("click Results/ContinueButton", "wait 0.1");
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        Assert.False(Loaded(MainScene.ResultsScene));
    }

    [Fact]
    public void QuittingMidRaceGoesHomeAndUnloadsTheTrack()
    {
        var h = Campaign();
        Start(h);
        h.Run("click " + Hud + "/QuitButton", "wait 0.1");
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        Assert.False(Loaded("TrackDesert"));
        // No VehicleDrive may survive the unload, so no car of the race is left behind.
        Assert.Empty(Object.FindObjectsOfType<VehicleDrive>());
    }

    [Fact]
    public void DailyChallengeStartsProgressesWithRacesPaysOnceAndWaitsForTheNextDay()
    {
        const string Panel = "AppState/Home/Challenge";
        var h = Campaign();
        var shown = h.Run("click " + Sel + "/BackButton", "click AppState/Home/ChallengeButton", "click " + Panel + "/StartButton", "show " + Panel);
        var challenge = MainScene.Challenge.ActiveChallenge;
        // The goal is 8 for the play-eight-games challenge and 3 otherwise.
        int goal = challenge.Challenge == DailyChallenge.ChallangeTypes.Play8Games ? 8 : 3;
        Has(shown, "Progress \"Progress: 0/" + goal + "\"", "StartButton (disabled)");
        // Adding 2 wins and 5 losses gives 7/8 on the games challenge, where every match counts,
        // and 2/3 on the other type, where only wins count; either way that is one short of the
        // goal.
        P.MatchesWon += 2;
        P.MatchesLost += 5;
        Has(h.Run("click AppState/Home/ChallengeButton", "show " + Panel), "Progress: " + (goal - 1) + "/" + goal);

        int currency = P.Currency;
        P.Exp = 195 - 10 - challenge.ExpReward; // the race's and the challenge's exp end just short of level 2
        h.Run("click AppState/Home/Singleplayer");
        Start(h);
        h.Run(Lap);
        // The race's win brings the challenge to goal, so the results scene shows it complete.
        Has(h.Run("click " + Hud + "/ContinueButton", "wait 2.6", "show Results/Challenge"), "Progress \"Progress: " + goal + "/" + goal + "\"");
        // Easy pays 5 Krystals for the race, and the challenge adds its own reward once.
        Assert.Equal(currency + 5 + challenge.KrystalReward, P.Currency);
        Has(h.Run("wait 5.5", "show Results/Gain"), "Currency \"" + P.Currency + "\"");
        Has(h.Run("wait 2", "show Results/Gain"), "Level \"" + P.Level + "\"");
        // A paid challenge leaves the panel with no new challenge to start.
        Has(h.Run("click Results/ContinueButton", "click AppState/Home/ChallengeButton", "show " + Panel), "NoChallenge");
    }

    [Fact]
    public void ArcadeCollectablesSpawnAtFreeSpotsScoreTheFirstVehicleThroughAndRankTheTopFour()
    {
        // Loads the desert track alone, without the main scene, so the arcade board and
        // collectables run by themselves.
        var h = new TestHost(loadMain: false);
        StandIn.Engine.LoadScene("TrackDesert");
        h.Run("wait 5.1");
        var first = Object.FindObjectOfType<ArcadeCollectable>().transform.parent;
        foreach (var name in new[] { "A", "B" })
        {
            // Two kinematic cars are placed on the collectable's spot; only the first one through
            // scores, so A gets 1 and the second slot stays empty.
            var car = Object.Instantiate(GameAssets.BotVehicle, first.position, Quaternion.identity);
            car.name = name;
            car.GetComponent<Rigidbody>().isKinematic = true;
        }
        Has(h.Run("wait 0.1", "show Arcade/Board"), "First \"A - 1\"", "Second \"\"");
        h.Run("wait 5");
        // After the respawn delay the collectable comes back at a different spot, because the cars
        // still occupy the first one.
        Assert.NotEqual(first, Object.FindObjectOfType<ArcadeCollectable>().transform.parent);

        var score = Object.FindObjectOfType<ArcadeScore>();
        // Names without a car in the scene get a new empty object. The counts are B 5, E 4, C 3
        // and D 2, and the board must rank exactly these top four.
        foreach (char name in "BBBBBEEEECCCDD") score.AddScoreToVehicle(GameObject.Find(name.ToString()) ?? new GameObject(name.ToString()));
        Assert.Matches("First \"B - 5\"\\s+Second \"E - 4\"\\s+Third \"C - 3\"\\s+Fourth \"D - 2\"", h.Run("show Arcade/Board"));
    }

    [Fact]
    public void CheckpointsCountInOrderLapsLeadThePlacesAndTheLastFinishEndsTheRace()
    {
        var h = Campaign();
        // Two laps, so the race ends only when gate 0 is crossed again after the second lap.
        GameAssets.Tracks[0].Laps = 2;
        Start(h);
        var lap = Player.GetComponent<VehicleLapProgress>();
        var gates = Object.FindObjectOfType<CheckpointManager>().Checkpoints;
        // Gates crossed out of order do not count: the first 2 and the first 3 are skipped, and
        // the sequence ends on lap 1 with gate 0 as the next gate.
        foreach (int i in new[] { 2, 0, 1, 3, 2, 3 }) lap.ProcessCheckpoint(gates[i]);
        Assert.Equal((1, 0), (lap.CurrentLapIndex, lap.ActiveCheckpointIndex));
        // Crossing gate 0 starts lap 2 and makes gate 1 the active gate.
        lap.ProcessCheckpoint(gates[0]);
        Assert.Equal((2, 1), (lap.CurrentLapIndex, lap.ActiveCheckpointIndex));
        Has(h.Run("wait 0.1", "show " + Hud), "Lap \"Lap 2/2\"", "Position \"1st\"");
        // Gates 1 to 3 of the last lap are not enough to finish; only the following gate 0
        // finishes the race.
        foreach (int i in new[] { 1, 2, 3 }) lap.ProcessCheckpoint(gates[i]);
        Assert.False(lap.FinishedRace);
        lap.ProcessCheckpoint(gates[0]);
        Assert.True(lap.FinishedRace);
        // The gates are fed right after the countdown, so the finish time is under one second.
        Has(h.Run("wait 0.1", "show " + Hud), "FinishTime \"0.");
    }

    [Fact]
    public void RewardsFollowTheDifficultyTheFirstCompletionAndTheLoss()
    {
        var h = Campaign();
        // Each row gives a difficulty, whether the player wins, and the expected gains. A first
        // Easy win pays 5 and 10, a Normal loss 2 and 5, a repeat Easy win only 3 and 10, and a
        // first Normal win 10 and 20.
        foreach (var (difficulty, won, currency, exp) in new[] { ("Easy", true, 5, 10), ("Normal", false, 2, 5), ("Easy", true, 3, 10), ("Normal", true, 10, 20) })
        {
            var expected = (P.Currency + currency, P.Exp + exp);
            h.Run("click " + Item + "/Select", "click " + Sel + "/Difficulty/" + difficulty, "click " + Sel + "/StartButton", "wait 0.2");
            // The finish order decides the result: the player first is a win, the player last is a
            // loss.
            foreach (var car in won ? Bots.Prepend(Player) : Bots.Append(Player)) car.GetComponent<VehicleLapProgress>().Finish();
            h.Run("wait 2.2", "click Results/ContinueButton", "click AppState/Home/Singleplayer");
            Assert.Equal(expected, (P.Currency, P.Exp));
        }
        // Three of the four races are wins, and a lost Normal race does not count as a completion,
        // so only Normal is marked complete and Hard is not.
        Assert.Equal((3, 1), (P.MatchesWon, P.MatchesLost));
        Assert.True(P.GetTrackWithDifficultyCompleted("track-desert", "Normal"));
        Assert.False(P.GetTrackWithDifficultyCompleted("track-desert", "Hard"));
    }
}
