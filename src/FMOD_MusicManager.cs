/*
 * Runs the game's music through one FMOD Studio master event, whose Track parameter picks the
 * piece, plus a snapshot that fades the music bus in and out depending on whether the player is
 * driving. Other scripts set trackSelect, Update notices the change, and PlaySelectedTrack
 * restarts the master event if it was stopped, then hands off to a per-track method. The
 * SerpentsPass track also starts a coroutine that keeps moving the trackBlend parameter to random
 * values. Start restores four player volume sliders from PlayerPrefs into a snapshot-control
 * event, and OnDestroy stops the events and saves the slider values locally and to the cloud.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;

public class FMOD_MusicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start. Later instances remove their own component.
    /// </summary>
    public static FMOD_MusicManager raceboxMusicManager = null;

    EventInstance menuMusicEvent;
    EventInstance raceMusicEvent;

    [HideInInspector]
    public FMOD_trackSelector trackSelect;
    /// <summary>
    /// Track last acted on. Update compares it with trackSelect, and PlaySelectedTrack reads this
    /// field rather than trackSelect.
    /// </summary>
    FMOD_trackSelector m_selectedTrack;

    Bus musicBus;
    [Range(0, 1)]
    public float debugMusicVolume;

    //Param Instances
    ParameterInstance raceTrackBlendParam;
    ParameterInstance raceTrackDynamicsParam;
    ParameterInstance menuTrackDynamicsParam;
    ParameterInstance musicVolumeParam;

    //Track Finish
    public ParameterInstance finalLapProgressParam;

    EventInstance masterMusicEvent;
    ParameterInstance musicTrackSelect;

    EventInstance gamePausedSnapshot;
    EventInstance volumeSlidersControlEvent;

    /// <summary>
    /// Snapshot whose Volume parameter Update sets to 1 or 0 to fade the music bus. Started by the
    /// race track methods and stopped by the summed menu track.
    /// </summary>
    EventInstance musicBusSnapshotEvent;

    EventInstance musicEventInstance;

    //Car Movement Dependant SFX
    [System.NonSerialized]
    public float playerCarMovement;
    //Player is driving to activate the music
    [System.NonSerialized]
    public bool isDriving;
    /// <summary>
    /// Grows every frame and is zeroed while driving, so it measures the time since driving last
    /// stopped.
    /// </summary>
    [SerializeField]
    float timeSincePlayerStopped;
    /// <summary>
    /// Time driven since the last fade-out. A stop shorter than waitTimeForFadeOut does not reset
    /// it.
    /// </summary>
    float timeSincePlayerStarted;

    /// <summary>
    /// The enum order is not the Track parameter value. Each play method sets its own number, from
    /// 0 for StopMusic to 6 for CrystalPeakMusicSummed.
    /// </summary>
    public enum FMOD_trackSelector
    {
        Null,
        StopMusic,
        MenuMusicSummed,
        SerpentsPassMusicSummed,
        LoomingShroomsMusicSummed,
        CrystalPeakMusicSummed
    }

    [Header("Music Param Values Update")]
    [Space(10)]
    [Range(0f, 60f)]
    public float trackBlendMinTime = 10;
    [Range(0f, 60f)]
    public float trackBlendMaxTime = 30;
    [Range(0f, 60f)]
    public float trackDynamicsMinTime = 10;
    [Range(0f, 60f)]
    public float trackDynamicsMaxTime = 30;
    /// <summary>
    /// Seconds of continuous driving before the music fades in, and seconds without driving before
    /// it fades out.
    /// </summary>
    public float waitTimeForFadeIn = 1.0f;
    public float waitTimeForFadeOut = 2.0f;

    public Slider playerSFXVolumeSlider;
    public Slider playerMusicVolumeSlider;
    public Slider playerCarVolumeSlider;
    public Slider playerOpponentCarVolumeSlider;

    bool isPlayingMusic;
    PLAYBACK_STATE playbackState;

    Coroutine m_trackBlendCo;
    Coroutine m_trackDynamicsCo;

    // Start is called before the first frame update
    void Start()
    {
        //Singleton Pattern
        if (raceboxMusicManager == null)
        {
            raceboxMusicManager = this;
        }

        else if (raceboxMusicManager != this)
        {
            // Removes only this component, not its GameObject, and skips the rest of Start so the
            // duplicate creates no events.
            Destroy(this);
            return;
        }
        // Started once here and left running. Track changes only alter its parameters, unless
        // StopMusic stops the music bus.
        masterMusicEvent = RuntimeManager.CreateInstance("event:/Score/MUS_MasterEvent");
        EventInstance inMenuSnapshot = RuntimeManager.CreateInstance("snapshot:/SNP_InMenu");
        inMenuSnapshot.release();

        musicBusSnapshotEvent = RuntimeManager.CreateInstance("snapshot:/SNP_MusicGroupBus");

        masterMusicEvent.start();

        //Grabs the music bus so we can stop it if we need to
        musicBus = RuntimeManager.GetBus("bus:/MusicGroupBus");
        m_selectedTrack = FMOD_trackSelector.Null;
        // UI sounds are muted here, and ResetSFXBusVolume restores them to full volume one second
        // later.
        FMODUnity.RuntimeManager.GetBus("bus:/SFXGroupBus/SFXsubmix/UIBus").setVolume(0);

        volumeSlidersControlEvent = RuntimeManager.CreateInstance("event:/Snapshot-Events/Player_Volume_Control_Snapshots");

        StartCoroutine(ResetSFXBusVolume());

        volumeSlidersControlEvent.start();

        // Each slider is optional. The saved value (default 1.0) is put on the slider and pushed
        // straight to the FMOD parameter.
        if (playerSFXVolumeSlider)
        {
            playerSFXVolumeSlider.value = PlayerPrefs.GetFloat("playerSFXVolume", 1.0f);
            UpdateSFXSliderVolume(playerSFXVolumeSlider.value);
        }

        if (playerMusicVolumeSlider)
        {
            playerMusicVolumeSlider.value = PlayerPrefs.GetFloat("playerMusicVolume", 1.0f);
            UpdateMusicSliderVolume(playerMusicVolumeSlider.value);
        }

        if (playerCarVolumeSlider)
        {
            playerCarVolumeSlider.value = PlayerPrefs.GetFloat("playerCarVolume", 1.0f);
            UpdatePlayerCarSliderVolume(playerCarVolumeSlider.value);
        }

        if (playerOpponentCarVolumeSlider)
        {
            playerOpponentCarVolumeSlider.value = PlayerPrefs.GetFloat("playerOpponentCarVolume", 1.0f);
            UpdateOpponentCarSliderVolume(playerOpponentCarVolumeSlider.value);
        }
    }

    void Update()
    {
        timeSincePlayerStopped += Time.deltaTime; //keeps track of the time since we've stopped

        // Fades apply only after a track method has set isPlayingMusic. Example with the defaults:
        // after 1 second of driving, Volume goes to 1; after 2 seconds without driving, it goes to
        // 0 and the driving time restarts from 0.
        if (isPlayingMusic)
        {
            if (isDriving)
            {
                timeSincePlayerStarted += Time.deltaTime;

                if (timeSincePlayerStarted >= waitTimeForFadeIn)
                {
                    musicBusSnapshotEvent.setParameterValue("Volume", 1);
                }

                timeSincePlayerStopped = 0; //resets this to 0 since we're driving now

            }

            else if (!isDriving && timeSincePlayerStopped >= waitTimeForFadeOut)
            {
                musicBusSnapshotEvent.setParameterValue("Volume", 0);

                timeSincePlayerStarted = 0; //resets this to 0 once we've faded out music

            }
        }

        // Any change to trackSelect, from any script, is acted on within one frame.
        if (trackSelect != m_selectedTrack)
        {
            m_selectedTrack = trackSelect;
            PlaySelectedTrack();
        }
    }

    /// <summary>
    /// Each pass sets a random blend, then waits a random time (10 to 30 seconds with the default
    /// limits). It then starts a fresh copy of itself and stores that handle, so StopCo always
    /// holds the coroutine that is currently waiting.
    /// </summary>
    IEnumerator FMOD_UpdateTrackBlendParam()
    {
        float randomParamValue = Random.Range(0.01f, 0.99f);

        masterMusicEvent.setParameterValue("trackBlend", randomParamValue);
        yield return new WaitForSeconds(Random.Range(trackBlendMinTime, trackBlendMaxTime));
        m_trackBlendCo = StartCoroutine(FMOD_UpdateTrackBlendParam());
    }

    /// <summary>
    /// Waits one second of scaled game time before unmuting the UI bus that Start set to 0.
    /// </summary>
    IEnumerator ResetSFXBusVolume()
    {
        Bus sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFXGroupBus/SFXsubmix/UIBus");

        yield return new WaitForSeconds(1);

        sfxBus.setVolume(1);
    }

    void PlayRaceMusic()
    {
        masterMusicEvent.setParameterValue("Track", 2);
        StopCo();
        m_trackBlendCo = StartCoroutine(FMOD_UpdateTrackBlendParam());
        isPlayingMusic = true;

    }

    /// <summary>
    /// Restarts the blend cycle from scratch, so only one blend coroutine runs after the switch.
    /// </summary>
    void PlaySerpentsPassMusicSummed()
    {
        masterMusicEvent.setParameterValue("Track", 4);
        musicBusSnapshotEvent.start();

        StopCo();
        m_trackBlendCo = StartCoroutine(FMOD_UpdateTrackBlendParam());
        isPlayingMusic = true;
    }

    /// <summary>
    /// Unlike SerpentsPass, this leaves any existing blend coroutine running and starts none.
    /// </summary>
    void PlayLoomingShroomsMusicSummed()
    {
        masterMusicEvent.setParameterValue("Track", 5);
        musicBusSnapshotEvent.start();
        isPlayingMusic = true;
    }

    void PlayCrystalPeakMusicSummed()
    {
        masterMusicEvent.setParameterValue("Track", 6);
        musicBusSnapshotEvent.start();
        isPlayingMusic = true;
    }

    //Final Lap
    public void SetFinalLapMusic()
    {
        //Sets the track to the Final Lap
        masterMusicEvent.setParameterValue("finalLap", 1);
    }

    public void ResetFinalLapMusic() //This only gets called if we disable the final lap selector before it's actually reached the last lap
    {
        //Sets the track to the Main
        masterMusicEvent.setParameterValue("finalLap", 0);
    }

    void PlayMenuMusic()
    {
        masterMusicEvent.setParameterValue("Track", 1);
        StopCo();
    }

    /// <summary>
    /// Stops the fade snapshot at once if it is playing, so the menu music plays without it, and
    /// also stops the blend coroutine.
    /// </summary>
    void PlayMenuMusicSummed()
    {
        masterMusicEvent.setParameterValue("Track", 3);
        musicBusSnapshotEvent.getPlaybackState(out playbackState);

        if(playbackState == PLAYBACK_STATE.PLAYING)
        {
            musicBusSnapshotEvent.stop(STOP_MODE.IMMEDIATE);
        }

        StopCo();
    }

    /// <summary>
    /// Handles are set to null after stopping, so a repeated call does nothing.
    /// </summary>
    void StopCo()
    {
        if (m_trackBlendCo != null)
        {
            StopCoroutine(m_trackBlendCo);
            m_trackBlendCo = null;
        }

        if (m_trackDynamicsCo != null)
        {
            StopCoroutine(m_trackDynamicsCo);
            m_trackDynamicsCo = null;
        }
    }

    /// <summary>
    /// Besides setting Track to 0, this stops every event on the music bus immediately.
    /// PlaySelectedTrack restarts the master event when it later finds it stopped.
    /// </summary>
    void StopMusic()
    {
        Debug.Log("StopMusic");
        //Sets the track to Null
        masterMusicEvent.setParameterValue("Track", 0);
        StopCo();

        RuntimeManager.GetBus("bus:/MusicGroupBus").stopAllEvents(STOP_MODE.IMMEDIATE);
    }

    void GamePaused()
    {
        gamePausedSnapshot.start();
    }

    void GameResumed()
    {
        gamePausedSnapshot.stop(STOP_MODE.IMMEDIATE);
    }

    //Volume Sliders

    public void UpdateSFXSliderVolume(float volume)
    {
        // Each slider method writes one named parameter on the volume-control event. Start calls
        // them to apply the saved values.
        volumeSlidersControlEvent.setParameterValue("playerSFXVolume", volume);
    }

    public void UpdateMusicSliderVolume(float volume)
    {
        volumeSlidersControlEvent.setParameterValue("playerMusicVolume", volume);

        Debug.Log("Music was set from playerPrefs with a value of : " + volume);
    }

    public void UpdatePlayerCarSliderVolume(float volume)
    {
        volumeSlidersControlEvent.setParameterValue("playerCarVolume", volume);
    }

    public void UpdateOpponentCarSliderVolume(float volume)
    {
        volumeSlidersControlEvent.setParameterValue("playerOpponentCarVolume", volume);
    }

    /// <summary>
    /// Also called by FMOD_MusicTrackSelector. It acts on m_selectedTrack, which only Update copies
    /// from trackSelect.
    /// </summary>
    public void PlaySelectedTrack()
    {
        Debug.Log("PlaySelectedTrack: " + m_selectedTrack.ToString()); 
        masterMusicEvent.getPlaybackState(out playbackState);
        // Null and StopMusic never restart the master event.
        if (playbackState == PLAYBACK_STATE.STOPPED && m_selectedTrack != FMOD_trackSelector.Null && m_selectedTrack != FMOD_trackSelector.StopMusic)
        {
            masterMusicEvent.start(); // stopped by StopMusic
        }
        switch (m_selectedTrack)
        {
            case FMOD_trackSelector.Null:
                break;

            case FMOD_trackSelector.StopMusic:
                StopMusic();
                break;

            case FMOD_trackSelector.MenuMusicSummed:
                PlayMenuMusicSummed();
                break;

            case FMOD_trackSelector.SerpentsPassMusicSummed:
                PlaySerpentsPassMusicSummed();
                break;

            case FMOD_trackSelector.LoomingShroomsMusicSummed:
                PlayLoomingShroomsMusicSummed();
                break;

            case FMOD_trackSelector.CrystalPeakMusicSummed:
                PlayCrystalPeakMusicSummed();
                break;
        }
    }

    private void OnDestroy()
    {
        // Stops immediately and releases the master, volume-control and fade snapshot instances.
        foreach (EventInstance instance in new[] { masterMusicEvent, volumeSlidersControlEvent, musicBusSnapshotEvent })
        {
            instance.stop(STOP_MODE.IMMEDIATE);
            instance.release();
        }

        // Saves each slider under the same key Start reads, both to PlayerPrefs and to the cloud
        // through SocialPlatformsManager.Instance. Values changed during play are therefore saved
        // only when this component is destroyed.
        if (playerSFXVolumeSlider)
        {
            PlayerPrefs.SetFloat("playerSFXVolume", playerSFXVolumeSlider.value);
            SocialPlatformsManager.Instance.AddPrefToCloud("playerSFXVolume", CloudPrefType.Float, playerSFXVolumeSlider.value);
        }

        if (playerMusicVolumeSlider)
        {
            PlayerPrefs.SetFloat("playerMusicVolume", playerMusicVolumeSlider.value);
            SocialPlatformsManager.Instance.AddPrefToCloud("playerMusicVolume", CloudPrefType.Float, playerMusicVolumeSlider.value);
        }

        if (playerCarVolumeSlider)
        {
            PlayerPrefs.SetFloat("playerCarVolume", playerCarVolumeSlider.value);
            SocialPlatformsManager.Instance.AddPrefToCloud("playerCarVolume", CloudPrefType.Float, playerCarVolumeSlider.value);
        }

        if (playerOpponentCarVolumeSlider)
        {
            PlayerPrefs.SetFloat("playerOpponentCarVolume", playerOpponentCarVolumeSlider.value);
            SocialPlatformsManager.Instance.AddPrefToCloud("playerOpponentCarVolume", CloudPrefType.Float, playerOpponentCarVolumeSlider.value);
        }
    }
}
