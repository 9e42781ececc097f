/*
 * Checks the game's FMOD sound through FMOD Studio's runtime API while the tests drive menus and
 * races with host commands. The helpers list live instances of an event, read parameter values and
 * playback state, and read bus volume and reverb sends. Race builds a campaign race on the desert
 * track with a chosen lap count. The tests then steer with the joystick, fire collisions or add
 * crowd control, and compare parameters against values worked out from vehicle positions. The menu
 * tests cover music selection, volume sliders restored after a restart, the in-menu snapshot and a
 * second music manager.
 */
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AudioTests
{
    /// <summary>
    /// FMOD paths of the score event, the player volume snapshot event, the music fade and in-menu
    /// snapshots, and the UI bus.
    /// </summary>
    const string Master = "event:/Score/MUS_MasterEvent", Volumes = "event:/Snapshot-Events/Player_Volume_Control_Snapshots";
    const string MusicFade = "snapshot:/SNP_MusicGroupBus", InMenu = "snapshot:/SNP_InMenu", UiBus = "bus:/SFXGroupBus/SFXsubmix/UIBus";
    /// <summary>
    /// The first-person engine path comes from the audio manager's own constant.
    /// </summary>
    const string Engine1P = Belberel.Audio.RaceBox_AudioManager.fmod_1pEngineEvent, Skid1P = "event:/Environmental/1P_skidding_sand_debris";
    const string Stick = "AppState/Campaign/Race/Steering/Joystick";

    /// <summary>
    /// Every live instance of the event, read through its description.
    /// </summary>
    static EventInstance[] Instances(string path)
    {
        RuntimeManager.GetEventDescription(path).getInstanceList(out var list);
        return list;
    }
    /// <summary>
    /// Reads the parameter's set value. The second out value, the final value after modulation, is
    /// discarded.
    /// </summary>
    static float Param(EventInstance instance, string name)
    {
        instance.getParameterValue(name, out float value, out _);
        return value;
    }
    /// <summary>
    /// Single throws unless exactly one instance exists, so each read also asserts that.
    /// </summary>
    static float Param(string path, string name) => Param(Instances(path).Single(), name);
    /// <summary>
    /// True when any instance answers its state query with OK and is playing.
    /// </summary>
    static bool Playing(string path) => Instances(path).Any(i => i.getPlaybackState(out var s) == FMOD.RESULT.OK && s == PLAYBACK_STATE.PLAYING);
    /// <summary>
    /// Wet level of the bus's channel group for the given reverb instance index.
    /// </summary>
    static float Reverb(string bus, int zone)
    {
        RuntimeManager.GetBus(bus).getChannelGroup(out var group);
        group.getReverbProperties(zone, out float wet);
        return wet;
    }

    // A single-player race on the desert track against three bots, at the end of its countdown.
    static TestHost Race(int laps)
    {
        var h = TestHost.Campaign(2);
        // The lap count is set on the first track before the race starts, so the race uses it.
        GameAssets.Tracks[0].Laps = laps;
        h.StartDesert(5f);
        return h;
    }

    [Fact]
    public void MenuPicksMenuMusicAndVolumeSlidersSetTheMixAndAreRestored()
    {
        var h = new TestHost();
        // The UI bus starts silent and is at full volume 3 s in, with the menu music playing on
        // score track 3.
        Assert.Equal(0f, BusVolume(UiBus));
        h.Run("wait 3");
        Assert.Equal(1f, BusVolume(UiBus));
        Assert.True(Playing(Master));
        Assert.Equal(3f, Param(Master, "Track"));
        Assert.Equal(1f, MainScene.Music.playerMusicVolumeSlider.value);
        // Changing the selector alone stops the score event, or starts it again, within 0.1 s.
        MainScene.Music.trackSelect = FMOD_MusicManager.FMOD_trackSelector.StopMusic;
        h.Run("wait 0.1");
        Assert.False(Playing(Master));
        MainScene.Music.trackSelect = FMOD_MusicManager.FMOD_trackSelector.MenuMusicSummed;
        h.Run("wait 0.1");
        Assert.True(Playing(Master));

        h.Run("click AppState/EULA/Accept", "click AppState/Home/Menu", "click AppState/Home/Menu/Settings",
            "type AppState/Settings/Volume/MusicVolume 0.4", "type AppState/Settings/Volume/OpponentCarVolume 0.2");
        // Each slider sets its parameter on the volume snapshot event, and the music slider also
        // sets the mixer's musicVolume.
        Assert.Equal(0.4f, Param(Volumes, "playerMusicVolume"));
        Assert.Equal(0.2f, Param(Volumes, "playerOpponentCarVolume"));
        MainScene.Music.playerMusicVolumeSlider.GetComponentInParent<VolumeController>().globalAudioMixer.GetFloat("musicVolume", out float mixed);
        Assert.Equal(0.4f, mixed);
        h = h.Restart();
        // After a restart the saved values are back on the slider and the snapshot, and the
        // untouched SFX volume stays at 1.
        h.Run("wait 1");
        Assert.Equal(0.4f, MainScene.Music.playerMusicVolumeSlider.value);
        Assert.Equal(0.4f, Param(Volumes, "playerMusicVolume"));
        Assert.Equal(0.2f, Param(Volumes, "playerOpponentCarVolume"));
        Assert.Equal(1f, Param(Volumes, "playerSFXVolume"));
    }

    /// <summary>
    /// Volume set on the bus, without its final value.
    /// </summary>
    static float BusVolume(string path)
    {
        RuntimeManager.GetBus(path).getVolume(out float volume, out _);
        return volume;
    }

    [Fact]
    public void PauseSnapshotRunsWhileItsScreenIsActive()
    {
        var h = new TestHost();
        h.Run("wait 3", "click AppState/EULA/Accept");
        // The in-menu snapshot plays only while Settings is open.
        Assert.False(Playing(InMenu));
        h.Run("click AppState/Home/Menu", "click AppState/Home/Menu/Settings");
        Assert.True(Playing(InMenu));
        h.Run("click AppState/Settings/Back");
        Assert.False(Playing(InMenu));
    }

    [Fact]
    public void RaceMusicSwitchesToFinalLapAndFadesWhileThePlayerStops()
    {
        var h = Race(2);
        // The race plays score track 4.
        Assert.Equal(4f, Param(Master, "Track"));
        // Holding the stick full right drives the car. The fade volume stays 1 while moving and
        // for 1.5 s after letting go, then is 0 one second later.
        h.Run("down " + Stick, "drag " + Stick + " 100 0", "wait 1.5");
        Assert.Equal(1f, Param(MusicFade, "Volume"));
        h.Run("up " + Stick, "wait 1.5");
        Assert.Equal(1f, Param(MusicFade, "Volume"));
        h.Run("wait 1");
        Assert.Equal(0f, Param(MusicFade, "Volume"));
        Assert.Equal(0f, Param(Master, "finalLap"));
        // Waits at most 30 one-second steps for the last lap; the assert after the loop fails if
        // the switch never comes.
        for (int i = 0; i < 30 && Param(Master, "finalLap") == 0f; i++) h.Run("wait 1");
        Assert.Equal(1f, Param(Master, "finalLap"));
        h.Run("click AppState/Campaign/Race/QuitButton", "wait 2");
        // Quitting the race resets finalLap and returns to menu track 3.
        Assert.Equal(0f, Param(Master, "finalLap"));
        Assert.Equal(3f, Param(Master, "Track"));
    }

    [Fact]
    public void CarSoundsFollowEachCarsState()
    {
        var h = Race(3);
        h.Run("down " + Stick, "drag " + Stick + " 100 0", "wait 1.5");
        var player = MainScene.Proxy.LocalVehicle;
        var engine = Instances(Engine1P).Single();
        // While accelerating, the engine and skid events run with RPM between 0.2 and 1 and the
        // car grounded. The engine's 3D position follows the car.
        Assert.InRange(Param(engine, "RPM"), 0.2f, 1f);
        Assert.Equal(1f, Param(engine, "isAccelerating"));
        Assert.Equal(1f, Param(engine, "isGrounded"));
        Assert.InRange(Param(Skid1P, "RPM"), 0.2f, 1f);
        engine.get3DAttributes(out var at);
        Assert.Equal(player.transform.position.x, at.position.x, 2);
        var bots = Object.FindObjectsOfType<FMOD_CarController>().Where(c => !c.GetComponentInParent<VehicleDrive>().IsLocalOrSinglePlayer).ToList();
        Assert.Equal(3, bots.Count);
        // Each bot's distanceToPlayer is its distance over 20 m, clamped to 0..1. A bot 10 m away
        // gives 0.5, and one 30 m away gives 1.
        foreach (var bot in bots)
            Assert.Equal(Mathf.Clamp01(Vector3.Distance(bot.transform.position, player.transform.position) / 20f), Param(bot.vehicleEngineEventInstance, "distanceToPlayer"), 2);

        // A car that is disabled and enabled again sounds again.
        var sounds = player.GetComponentInChildren<FMOD_CarController>();
        // Disabling the sound component stops the engine event at once, and enabling it starts the
        // event again, without waiting a frame.
        sounds.enabled = false;
        Assert.False(Playing(Engine1P));
        sounds.enabled = true;
        Assert.True(Playing(Engine1P));
    }

    [Fact]
    public void CollisionsPlayImpactSoundsThroughVehicleCollisionEvents()
    {
        var h = Race(3);
        // A box collider on layer 9 is the wall the player hits.
        var wall = new GameObject("Wall") { layer = 9 }.AddComponent<BoxCollider>();
        var player = MainScene.Proxy.LocalVehicle;
        // The collision is sent straight to the vehicle with one contact on the wall, its normal
        // pointing left, and a relative velocity of 2.75 along z. The impactForce expected for it
        // is 0.5.
        player.SendMessage("OnCollisionEnter", new Collision(new[] { new ContactPoint(player.transform.position, -Vector3.right, null, wall) }, new Vector3(0f, 0f, 2.75f)));
        h.Run("wait 0.1");
        var impact = Instances("event:/Car Heirarchy/Impacts/1p_Car_Impacts").Single();
        Assert.True(Playing("event:/Car Heirarchy/Impacts/1p_Car_Impacts"));
        Assert.Equal(0.5f, Param(impact, "impactForce"), 3);
        impact.get3DAttributes(out var at);
        Assert.Equal(player.transform.position.z, at.position.z, 2);
    }

    [Fact]
    public void ReverbZonesSendTheEngineBusesByTheLocalVehiclesDistance()
    {
        var h = Race(3);
        const string bus1P = Belberel.Audio.RaceBox_AudioManager.fmod_1pCarsEngineBus, bus3P = Belberel.Audio.RaceBox_AudioManager.fmod_3pCarsEngineBus;
        var stands = GameObject.Find("Audio/Stands").transform.position;
        // The expected send falls linearly from 1 at the stands to 0 at 12 m, so a car 6 m away
        // gives 0.5. The InRange check keeps the car well inside that range.
        float send = 1f - Vector3.Distance(MainScene.Proxy.LocalVehicle.transform.position, stands) / 12f;
        Assert.InRange(send, 0.1f, 0.9f);
        Assert.Equal(send, Reverb(bus1P, 0), 2);
        // The third-person engine bus gets 0.6 of that send, and reverb index 1 stays dry.
        Assert.Equal(send * 0.6f, Reverb(bus3P, 0), 2);
        Assert.Equal(0f, Reverb(bus1P, 1));
    }

    [Fact]
    public void CrowdControlDucksTheSecondAndThirdNearestRemoteEngines()
    {
        var h = Race(3);
        MainScene.AddCrowdControl(new GameObject("Crowd"));
        h.Run("wait 4");
        var player = MainScene.Proxy.LocalVehicle.transform.position;
        // Remote engines are sorted from nearest to farthest. The nearest is expected untouched
        // and the next two lowered by 6 and 12, all with -80 as their max distance attenuation
        // volume.
        var bots = Object.FindObjectsOfType<FMOD_CarController>().Where(c => !c.GetComponentInParent<VehicleDrive>().IsLocalOrSinglePlayer)
            .OrderBy(c => Vector3.Distance(c.GetComponentInParent<VehicleDrive>().transform.position, player)).ToList();
        Assert.Equal(new[] { 0f, -6f, -12f }, bots.Select(b => Param(b.vehicleEngineEventInstance, "crowdControlParam")));
        Assert.All(bots, b => Assert.Equal(-80f, b.maxDistanceAttenuationVolume));
    }

    [Fact]
    public void SecondMusicManagerIsDroppedWithoutPlayingTwice()
    {
        var h = new TestHost();
        // Added before the first frames run; after them only one score instance and one manager
        // are left.
        new GameObject("Extra").AddComponent<FMOD_MusicManager>();
        h.Run("wait 3");
        Assert.Single(Instances(Master));
        Assert.Single(Object.FindObjectsOfType<FMOD_MusicManager>());
        // Quitting stops both the score event and the volume snapshot event.
        StandIn.Engine.Quit();
        Assert.False(Playing(Master) || Playing(Volumes));
    }
}
