// The online Quickplay screen: the "Quickplay" state under AppState (GameModeSelector.QuickplayOnline) holding the
// QuickplayManager (matchmaker at matchHost/matchPort, default MATCH_SERVICE or 127.0.0.1:5050; the lobby-player and
// race-vehicle prefabs it spawns), NetworkTimeSync, TrackManager (the track scenes only) and its own state machine:
// Lobby (QuickplayLobbyUI: status, the four slots with name and emblem, the tracks each player owns, the dev track
// picker of a development build), Race (the HUD) and Result (loads the "Results" scene, shows the rank, offers another
// match). The manager's events move between them; leaving shuts the network down and goes home.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class MainScene
{
    public static QuickplayManager NetMan;

    static partial void BuildQuickplay()
    {
        var man = NetMan = Proxy.NetMan = Quickplay.AddComponent<QuickplayManager>();
        man.LocalPlayerProxy = Proxy;
        if (Debug.isDebugBuild) man.TrackSelectMode = QuickplayManager.TrackSelectModes.Dev; // a development build (--dev) picks by hand
        man.playerSpawnMethod = PlayerSpawnMethod.RoundRobin;
        man.PlayerLobbyPrefab = Engine.CreatePrefab("QuickplayLobbyPlayer", go => NetPlayer(go)).GetComponent<QuickplaySlot>();
        man.PlayerVehiclePrefab = GameAssets.QuickplayVehicle();
        man.spawnPrefabs.AddRange(new[] { man.PlayerLobbyPrefab.gameObject, man.PlayerVehiclePrefab });
        var sync = man.TimeSync = Proxy.TimeSync = Quickplay.AddComponent<NetworkTimeSync>();
        sync.NetMan = man;
        var tracks = man.TrackManager = Quickplay.AddComponent<TrackManager>();
        tracks.PlayerProxy = Proxy;
        tracks.IgnoreFromBuild = Enumerable.Range(0, SceneManager.sceneCountInBuildSettings).Select(i => Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)))
            .Where(scene => !GameAssets.Tracks.Exists(t => t.SceneName == scene)).ToList();

        var states = Quickplay.AddComponent<ObjectStateManager>();
        var lobby = states.StartStateObject = Ui.Obj("Lobby", Quickplay);
        var race = Ui.Obj("Race", Quickplay);
        var results = Ui.Obj("Result", Quickplay);
        var power = BuildQuickplayHud(man, race);
        var campaignPower = Proxy.ActivePowerUI;
        UnityAction campaignPowerBack = () => Proxy.ActivePowerUI = campaignPower;
        man.OnClientStartRace.AddListener(() => { Proxy.ActivePowerUI = power; states.GotoStateObject(race); });
        man.OnClientEndRace.AddListener(() => { campaignPowerBack(); states.GotoStateObject(results); });
        man.OnClientReturnHome.AddListener(() => { campaignPowerBack(); AppState.GotoStateObject(Home); });
        man.OnClientRestartMatchmaking.AddListener(() => { campaignPowerBack(); AppState.GotoStateObject(Quickplay); });

        var ui = man.LobbyUI = lobby.AddComponent<QuickplayLobbyUI>();
        ui.Manager = man;
        ui.EmblemMan = Emblems;
        ui.PlayerProxy = Proxy;
        ui.StatusContainer = Ui.Obj("Status", lobby);
        ui.StatusTextMajor = Ui.Label("Major", ui.StatusContainer);
        ui.StatusTextMinor = Ui.Label("Minor", ui.StatusContainer);
        ui.DetailsContainer = Ui.Obj("Details", lobby);
        man.MatchMakerText = Ui.Add<Text>("Matcher", ui.DetailsContainer);
        man.ServerSideText = Ui.Add<Text>("Server", ui.DetailsContainer);
        man.ClientSideText = Ui.Add<Text>("Client", ui.DetailsContainer);
        ui.PlayerNameText = new Text[4];
        ui.SlotStates = new List<Image>();
        for (int i = 0; i < 4; i++)
        {
            var slot = Ui.Obj("Slot" + i, lobby);
            ui.PlayerNameText[i] = Ui.Add<Text>("Name", slot);
            ui.SlotStates.Add(Ui.Add<Image>("Emblem", slot));
        }
        ui.TrackContent = Ui.Obj("Tracks", lobby).transform;
        ui.MultiplayerTrackPickUIObject = Engine.CreatePrefab("TrackPick", go =>
        {
            var pick = go.AddComponent<MultiplayerTrackPickUI>();
            pick.Thumb = Ui.Add<Image>("Thumb", go);
            pick.OwnSlots = Enumerable.Range(0, 4).Select(i => Ui.Add<Image>("Owner" + i, go)).ToList();
            pick.OwnText = Ui.Label("Owned", go);
            pick.PrefText = Ui.Label("Chance", go);
        });
        ui.SelectedTrackLoadImage = Ui.Add<Image>("SelectedTrack", lobby);
        ui.StartRaceButton = Ui.Button("StartRaceButton", lobby, null, "Start race");
        Ui.Button("DetailsButton", lobby, ui.ToggleDetails, "Details");
        Ui.Button("CancelButton", lobby, man.SignalReturnHome, "Cancel");

        var dev = ui.DevTrackSelection = Ui.Obj("DevTrackSelection", lobby, false);
        ui.DevTrackSelectButton = Ui.Button("DevTrackButton", lobby, () => dev.SetActive(true), "Pick track");
        var picker = dev.AddComponent<DevTrackSelection>();
        picker.TrackManager = tracks;
        picker.QuickplayManager = man;
        picker.TrackButtonTemplate = Ui.Button("TrackButton", dev).gameObject;
        Ui.Add<Text>("Text", picker.TrackButtonTemplate);
        picker.BuildTracksContainer = Ui.Obj("BuildTracks", dev);
        picker.ServerTracksContainer = Ui.Obj("ServerTracks", dev);
        Ui.Button("CloseButton", dev, () => dev.SetActive(false), "Close");

        var scene = results.AddComponent<StateScene>();
        scene.SceneName = ResultsScene;
        scene.Automatic = true;
        Ui.Label("Rank", results).gameObject.AddComponent<OnlineRankingTracker>();
        Ui.Button("AgainButton", results, man.RestartMatchmaking, "Race again");
    }

    // The online race HUD: countdown, race and forced-end times on the network clock, place and lap, steering, the
    // power button, quitting (leaves the match) and the crowd mix of the remote engines. Returns its power panel.
    static PowerUI BuildQuickplayHud(QuickplayManager man, GameObject hud)
    {
        var (time, lap, _, power) = RaceHud(hud);
        man.RaceTime = time;
        time.NetTimeSync = man.TimeSync;
        time.RaceForcedEndTimeText = Ui.Label("ForcedEnd", time.gameObject);
        lap.TrackManager = man.TrackManager;

        Ui.Button("QuitButton", hud, man.SignalReturnHome, "Quit");
        AddCrowdControl(hud);
        return power;
    }

    // What both network prefabs hold: an identity the owning player's client has authority over, and the match slot.
    internal static QuickplaySlot NetPlayer(GameObject go)
    {
        go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
        return go.AddComponent<QuickplaySlot>();
    }
}

public static partial class GameAssets
{
    // The online race vehicle: a player vehicle whose slot points at the lobby player and whose state VehicleNetSync sends.
    public static GameObject QuickplayVehicle() => Engine.CreatePrefab("QuickplayVehicle", go =>
    {
        MainScene.NetPlayer(go).IsVehicle = true;
        var drive = Vehicle(go);
        drive.SetSavedDriveMode = true;
        AimLine(drive);
        var sync = drive.net = go.AddComponent<VehicleNetSync>();
        sync.drive = drive;
        sync.aim = drive.aim;
        sync.progress = drive.progress;
        sync.LocalPlayerIndicator = Ui.Obj("LocalPlayer", go);
    });
}
