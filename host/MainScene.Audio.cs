// The main scene's audio: RaceBox_AudioManager and FMOD_MusicManager on "Audio", the four volume sliders (with
// VolumeController) on the settings screen, the menu music selector on the home screen, the pause snapshot on settings.
// Also the audio the vehicle prefabs and track scenes hold: car sounds, race music and reverb zones.
using Belberel.Audio;
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class MainScene
{
    public static FMOD_MusicManager Music;

    static partial void BuildAudio()
    {
        var audio = Ui.Obj("Audio");
        audio.transform.SetAsFirstSibling(); // torn down first at quit, so FMOD_MusicManager.OnDestroy still reads the sliders
        audio.AddComponent<RaceBox_AudioManager>();
        Music = audio.AddComponent<FMOD_MusicManager>();

        var volume = Ui.Obj("Volume", Settings);
        var mixer = volume.AddComponent<VolumeController>();
        mixer.globalAudioMixer = Engine.Asset(() => new AudioMixer { name = "GlobalMixer" });
        Music.playerSFXVolumeSlider = VolumeSlider("SFXVolume", volume, Music.UpdateSFXSliderVolume, mixer.UpdateSFXVolume);
        Music.playerMusicVolumeSlider = VolumeSlider("MusicVolume", volume, Music.UpdateMusicSliderVolume, mixer.UpdateMusicVolume);
        Music.playerCarVolumeSlider = VolumeSlider("CarVolume", volume, Music.UpdatePlayerCarSliderVolume);
        Music.playerOpponentCarVolumeSlider = VolumeSlider("OpponentCarVolume", volume, Music.UpdateOpponentCarSliderVolume);
        volume.AddComponent<FMOD_PlayerPauseSnapshotTrigger>();

        MusicSelector(Home, FMOD_MusicManager.FMOD_trackSelector.MenuMusicSummed);
    }

    static Slider VolumeSlider(string name, GameObject parent, params UnityEngine.Events.UnityAction<float>[] listeners)
    {
        var slider = Ui.Add<Slider>(name, parent);
        foreach (var listener in listeners) slider.onValueChanged.AddListener(listener);
        return slider;
    }

    // A screen that picks the music while it is active.
    public static void MusicSelector(GameObject screen, FMOD_MusicManager.FMOD_trackSelector track,
        FMOD_MusicTrackSelector.ResetParameterOnDisable reset = FMOD_MusicTrackSelector.ResetParameterOnDisable.None)
    {
        var selector = screen.AddComponent<FMOD_MusicTrackSelector>();
        selector.localTrackSelect = track;
        selector.resetParamOnDisable = reset;
    }

    // A vehicle prefab's car sounds: FMOD_CarController on the skin root (VehicleSkin), fed by the vehicle's VehicleEffects.
    public static void AddCarAudio(GameObject vehicle)
    {
        var skin = vehicle.GetComponent<VehicleSkinSwapper>().VehicleSkinParent.gameObject;
        if (!skin.GetComponent<VehicleSkin>()) skin.AddComponent<VehicleSkin>();
        var car = skin.AddComponent<FMOD_CarController>();
        car.vehicleEffectsParameters = vehicle.GetComponentInChildren<VehicleEffects>();
        car.maxDistanceAttenuationVolume = -80f;
        car.localEngineEventString = RaceBox_AudioManager.fmod_1pEngineEvent;
        car.remoteEngineEventString = "event:/Car Heirarchy/3rd Person/3P_Car_Engine_Master_Struct";
        car.localImpactsEventString = "event:/Car Heirarchy/Impacts/1p_Car_Impacts";
        car.remoteImpactsEventString = "event:/Car Heirarchy/Impacts/3p_Car_Impacts";
    }

    // The crowd mix of a race screen (Quickplay's): the second and third nearest remote engines are ducked.
    public static void AddCrowdControl(GameObject raceScreen)
    {
        var crowd = raceScreen.AddComponent<FMOD_CrowdControl>();
        crowd.PlayerProxy = Proxy;
        crowd.volumeReductionDB = -6f;
    }

    // A track scene's audio: its race music (the final-lap music reset when it goes) and a reverb zone on each straight.
    public static void AddTrackAudio(float halfX, float halfZ)
    {
        var audio = Ui.Obj("Audio");
        MusicSelector(audio, audio.scene.name == "TrackDesert" ? FMOD_MusicManager.FMOD_trackSelector.SerpentsPassMusicSummed
            : FMOD_MusicManager.FMOD_trackSelector.LoomingShroomsMusicSummed, FMOD_MusicTrackSelector.ResetParameterOnDisable.FinalLapParam);
        audio.AddComponent<FMOD_EnvironmentalSounds>().environmentReverbs = new[]
        {
            ReverbZone("Stands", audio, new Vector3(0f, 0f, -halfZ), halfX), ReverbZone("Cliffs", audio, new Vector3(0f, 0f, halfZ), halfX)
        };
    }

    static FMOD_EnvironmentalSounds.FMODPositionalReverb ReverbZone(string name, GameObject parent, Vector3 at, float size)
    {
        var zone = Ui.Obj(name, parent);
        zone.transform.position = at;
        return new FMOD_EnvironmentalSounds.FMODPositionalReverb
        {
            name = name, position = zone.transform, size = size, distanceAttenuation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)),
            bussesToSend = new[]
            {
                new FMOD_EnvironmentalSounds.BusReverbSend { busName = RaceBox_AudioManager.fmod_1pCarsEngineBus, sendAmountMultiplier = 1f },
                new FMOD_EnvironmentalSounds.BusReverbSend { busName = RaceBox_AudioManager.fmod_3pCarsEngineBus, sendAmountMultiplier = 0.6f }
            }
        };
    }
}
