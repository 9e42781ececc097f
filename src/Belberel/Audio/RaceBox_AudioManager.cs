/*
 * Sets up the game's FMOD audio. On its first Start the component stores itself in a static field,
 * takes the Studio and low-level system handles from RuntimeManager, applies buffer, channel and
 * sample-rate settings, and makes sure the tagged main camera carries a StudioListener. The string
 * constants are FMOD Studio paths (event:/, snapshot:/, bus:/, bank:/) and parameter names that
 * other scripts pass to the helpers here. The static helpers create an event instance from a path,
 * attach it to a GameObject so it follows that transform and Rigidbody, start it, and return the
 * instance or one of its parameters to the caller, who then owns it. Mixer snapshots go through
 * the instance method ToggleMixerSnapshot instead, which keeps one cached instance per snapshot
 * path.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using FMOD.Studio;

namespace Belberel.Audio {
    public class RaceBox_AudioManager : MonoBehaviour {
       

        /// <summary>
        /// This is set in Start rather than Awake, so it stays null for any script that reads it
        /// before this component's Start has run. Only the first instance to start is stored here.
        /// </summary>
        public static RaceBox_AudioManager raceboxAudioManager = null;

        /// <summary>
        /// This is assigned only when Start has to add a listener to the main camera. If the camera
        /// already had one, this keeps whatever the inspector set.
        /// </summary>
        public StudioListener mainFMODListener;
        /// <summary>
        /// This is filled from RuntimeManager in Start and holds a default handle until then.
        /// </summary>
        public FMOD.Studio.System fmodStudioSystem;
        public FMOD.System fmodLowLevelSystem;


        [Space(8), Header("ADVANCED SETTINGS EXPOSED:")]
        [Space(8), Tooltip("Correct starting DSP is: 512")] public DSPBufferSize dspBufferSize = DSPBufferSize._512;
        /// <summary>
        /// This is cast to int and passed as the output rate in Hz. Together with dspBufferSize it
        /// fixes the mixer's block duration: 1024 samples at 48000 Hz is also about 21.3 ms per
        /// block.
        /// </summary>
        public LowLevelSystemSamplingRate samplingRate = LowLevelSystemSamplingRate._24000;

        EventInstance volumeSlidersControlEvent;

        

        /// <summary>
        /// Main FMOD Events:
        /// </summary>
        public const string fmod_TestEvent = "event:/Test";
        /// <summary>
        /// Each event path must match an event inside a loaded bank, or creating an instance from
        /// it fails.
        /// </summary>
        public const string fmod_1pEngineEvent = "event:/Car Heirarchy/1st Person/1P_Car_Engine_Master_Struct";
        public const string fmod_1pCarSkiddingSandEvent = "event:/Environmental/1P_skidding_sand_debris";
        public const string fmod_3pCarSkiddingSandEvent = "event:/Environmental/3P_skidding_sand_debris";
        public const string fmod_1pCarLandingEvent = "event:/Car Heirarchy/Impacts/1p_Car_Landing";
        public const string fmod_3pCarLandingEvent = "event:/Car Heirarchy/Impacts/3p_Car_Landing";
        public const string fmod_arPlacementFeedbackEvent = "event:/UI/AR_placement";
        public const string fmod_MasterMusicEvent = "event:/Score/MUS_MasterEvent";
        public const string fmod_MenuMusicEvent = "event:/Score/MUS_spaceDesertMenu";
        public const string fmod_MenuMusicSummedEvent = "event:/Score/MUS_spaceDesertMenu_Summed";
        public const string fmod_spaceRaceMusic = "event:/Score/MUS_spaceRace";
        public const string fmod_spaceRaceMusicSummed = "event:/Score/MUS_spaceRace_Summed";
        public const string fmod_uiConfirmEvent = "event:/UI/Confirm";
        public const string fmod_uiCancelEvent = "event:/UI/Cancel";
        public const string fmod_uiPurchaseCurrencyEvent = "event:/UI/Currency_purchase";
        public const string fmod_uiMenyMoveEvent = "event:/UI/rotating_meny_move";
        public const string fmod_uiVehicleEquipEvent = "event:/UI/vehicle_equip";
        public const string fmod_uiEmblemGetEvent = "event:/Alerts, Announcements, Stingers/emblem_get";
        public const string fmod_uiExpGainTick = "event:/UI/ui_result_tick";
        public const string fmod_uiExpGainRise = "event:/UI/ui_resut_rise";
        public const string fmod_checkpointEvent = "event:/Alerts, Announcements, Stingers/Checkpoint";
        public const string fmod_newLapEvent = "event:/Alerts, Announcements, Stingers/new_lap";
        public const string fmod_raceCountdownEvent = "event:/Alerts, Announcements, Stingers/race_start_countdown_chimes";
        public const string fmod_playerConnectedEvent = "event:/Alerts, Announcements, Stingers/player_connect";
        public const string fmod_playerDisconnectedEvent = "event:/Alerts, Announcements, Stingers/player_disconnect";
        public const string fmod_ShieldPowerUpActivate = "event:/Alerts, Announcements, Stingers/PowerUps/1P/1P_PowerUp_shield_start";
        public const string fmod_ShieldPowerUpEnd = "event:/Alerts, Announcements, Stingers/PowerUps/1P/1P_PowerUp_shield_end";
        public const string fmod_3pShieldPowerUpActivate = "event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_shield_start";
        public const string fmod_3pShieldPowerUpEnd = "event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_shield_end";
        public const string fmod_WroomsPickupEvent = "event:/Alerts, Announcements, Stingers/PowerUps/Wrooms_Pickup";
        public const string fmod_1pBoostPowerUpEvent = "event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_PowerUp_boost";
        public const string fmod_3pBoostPowerUpEvent = "event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_boost";
        public const string fmod_1pTractorPowerUpEvent = "event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_TractorBeam_start";
        public const string fmod_3pTractorPowerUpEvent = "event:/Alerts, Announcements, Stingers/PowerUps/3P/3p_TractorBeam_start";
        public const string fmod_EmpBombPlacedEvent = "event:/Alerts, Announcements, Stingers/PowerUps/EMP_placed_loop";
        public const string fmod_EmpBombPActivatedEvent = "event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_EMP_Activated";


        /// <summary>
        /// Music, car engine, and surface parameters:
        /// </summary>
        public const string fmodParam_rpm = "RPM"; //RPMs play different sample rate of engine sound
        public const string fmodParam_load = "Load"; //Speed of player vehicle
        public const string fmodParam_isGrounded = "isGrounded";
        public const string fmodParam_isAccelerating = "isAccelerating";
        public const string fmodParam_surface = "surface"; //Terrain type under vehicle
        public const string fmodParam_driftingAmt = "skiddingAmt";
        public const string fmodParam_driftingAccel = "deSkidding";
        public const string fmodParam_throttleFluctuation = "throttleFluct";
        public const string fmodParam_engineFilteringFluct = "filteringFluct";
        public const string fmodParam_impactForce = "impactForce";
        public const string fmodParam_raceMusicTrackBlendParam = "trackBlend";
        public const string fmodParam_raceMusicTrackDynamicsParam = "dynamics";
        public const string fmodParam_startRaceCountdown = "startCountdown";
        public const string fmodParam_musicVolumeParam = "Volume"; //for fading music in and out during countdown & online joins
        public const string fmod_masterMusicEventTrackSelect = "Track";
        public const string fmod_masterMusicEventFinalLapParam = "finalLap";
        public const string fmod_ARplacementParam = "ar_placement"; //to tell SFX script when AR is / is not placed.
        public const string fmod_3pCarDistanceToPlayer = "distanceToPlayer"; //0D perameter controlling distance of opponents from player vehicle
        public const string fmod_crowdControlParam = "crowdControlParam"; //controlls crowd liveliness depending on race start / race end proximity
        public const string fmod_powerMeterParam = "powerupMeterFill";

        /// <summary>
        /// Main FMOD SnapShots:
        /// </summary>
        public const string fmodSnapshot_InMenu = "snapshot:/SNP_InMenu";
        public const string fmodSnapshot_playerMusicBusVolume = "snapshot:/SNP_PlayerMusicVolume";
        public const string fmodSnapshot_playerSFXBusVolume = "snapshot:/SNP_PlayerSFXVolume";
        public const string fmodSnapshot_musicGroupBus = "snapshot:/SNP_MusicGroupBus";
        public const string fmod_MusicVolumeSnapshotParam = "playerMusicVolume";
        public const string fmod_SFXVolumeSnapshotParam = "playerSFXVolume";
        public const string fmod_PlayerCarVolumeSnapshotParam = "playerCarVolume";
        public const string fmod_OpponentCarVolumeSnapshotParam = "playerOpponentCarVolume";
        public const string fmod_PlayerVolumeSlidersControlEvent = "event:/Snapshot-Events/Player_Volume_Control_Snapshots";
        public const string fmod_1pCarBusEffectsSnapshot = "event:/Snapshot-Events/1P_Car_Bus_Effect_Snapshot";
        public const string fmod_3pCarAttenuationSnapshot = "event:/Snapshot-Events/3p_Car_Attenuation_Snapshot";


        /// <summary>
        /// FMOD return bus routing addresses
        /// </summary>
        public const string fmod_musicGroupBus = "bus:/MusicGroupBus";
        public const string fmod_HighEnergyMusicReturnBus = "bus:/MusicGroupBus/MusBus_HighEnergy";
        public const string fmod_TribalMusicReturnBus = "bus:/MusicGroupBus/MusBus_Tribal";
        public const string fmod_1pCarsGroupBus = "bus:/1pCarsBus";
        public const string fmod_1pCarsEngineBus = "bus:/SFXGroupBus/1pCarsGroupBus/1pCarsEngine";
        public const string fmod_3pCarsGroupBus = "bus:/3pCarsBus";
        public const string fmod_3pCarsEngineBus = "bus:/SFXGroupBus/3pCarsBus/3pCarsEngine";

        /// <summary>
        /// FMOD Bank locations
        /// </summary>
        public const string fmod_1pCarBank = "bank:/1P_Car_Bank";
        public const string fmod_3pCarBank = "bank:/3P_Car_Bank";
        public const string fmod_serpentsPassMusicBank = "bank:/SerpentsPassMusicBank";
        public const string fmod_menuMusicBank = "bank:/MenuMusicBank";
        public const string fmod_masterBank = "bank:/Master Bank"; //Everything else that is not dynamic to the two car banks

        private void Start()
        {
            // A second manager only logs this error. It neither replaces the stored instance nor
            // destroys itself, so its settings below are never applied.
            if (raceboxAudioManager != null)
            {
                Debug.LogError("AudioManager " + raceboxAudioManager.gameObject.name + " already exist.");
            }
            else
            {
                raceboxAudioManager = this;
                UnityEngine.Debug.Log("AUDIOMANAGER INSTANCED");

                // Taking the handles from RuntimeManager means this component works on the FMOD
                // system the Unity integration created, rather than building one of its own.
                fmodStudioSystem = RuntimeManager.StudioSystem;


                FMOD.Studio.CPU_USAGE _cpuUsage = new CPU_USAGE();
                fmodStudioSystem.getCPUUsage(out _cpuUsage);

                fmodLowLevelSystem = RuntimeManager.LowlevelSystem;

                uint versionNumber;

                fmodLowLevelSystem.getVersion(out versionNumber);

                switch (dspBufferSize)
                {
                    case DSPBufferSize._512:
                        dspBufferSize = DSPBufferSize._512;
                        break;
                    case DSPBufferSize._1024:
                        dspBufferSize = DSPBufferSize._1024;
                        break;
                    case DSPBufferSize._2048:
                        dspBufferSize = DSPBufferSize._2048;
                        break;
                    case DSPBufferSize._4096:
                        dspBufferSize = DSPBufferSize._4096;
                        break;

                }

                switch (samplingRate)
                {
                    case LowLevelSystemSamplingRate._24000:
                        samplingRate = LowLevelSystemSamplingRate._24000;
                        break;

                    case LowLevelSystemSamplingRate._44100:
                        samplingRate = LowLevelSystemSamplingRate._44100;
                        break;

                    case LowLevelSystemSamplingRate._48000:
                        samplingRate = LowLevelSystemSamplingRate._48000;
                        break;
                }


                // Only vol0virtualvol is set here. Combined with VOL0_BECOMES_VIRTUAL in the init
                // flags below, any channel whose audible volume falls to 0.001 or lower is made
                // virtual and stops using a real voice until it gets louder again.
                var advancedLevelSettings = new FMOD.ADVANCEDSETTINGS();
                advancedLevelSettings.vol0virtualvol = 0.001f;
                fmodLowLevelSystem.setAdvancedSettings(ref advancedLevelSettings);
                // The second argument asks for 4 buffers of dspBufferSize samples each. With the
                // default 512 at 24000 Hz, the mixer holds about 4 × 21.3 ≈ 85 ms of audio ahead.
                fmodLowLevelSystem.setDSPBufferSize((uint)dspBufferSize, 4);
                // This limits actually mixed voices to 64. With the 128 channels passed to init
                // below, up to 128 sounds can be tracked while at most 64 are heard at once.
                fmodLowLevelSystem.setSoftwareChannels(64);
                // The output is stereo with 2 raw speakers. The rate comes from samplingRate's
                // numeric value, so _44100 passes 44100.
                fmodLowLevelSystem.setSoftwareFormat((int)samplingRate, FMOD.SPEAKERMODE.STEREO, 2);
                // The buffer, channel, format and advanced-settings calls must precede init, which
                // is why they are all made first. PROFILE_ENABLE lets the FMOD profiler connect to
                // this system.
                fmodLowLevelSystem.init(128, FMOD.INITFLAGS.PROFILE_ENABLE | FMOD.INITFLAGS.VOL0_BECOMES_VIRTUAL, IntPtr.Zero);
               

                // The camera is found by tag, so only one GameObject tagged MainCamera is checked,
                // and none if no object carries the tag.
                GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");

                if (mainCamera != null && mainCamera.GetComponent<StudioListener>() == null)
                {
                    // Adding the listener at runtime gives 3D events a listening position on the
                    // camera even when the scene was built without one.
                    mainFMODListener = mainCamera.AddComponent<StudioListener>();
                    Debug.LogWarning("No FMOD Listener was found on Main Camera! This component was instead added on awake!");
                }
              
            }
        }


        /// <summary>
        /// Each member's value equals its rate in Hz, so a plain cast yields the number FMOD
        /// expects.
        /// </summary>
        public enum LowLevelSystemSamplingRate
        {
            _24000 = 24000,
            _44100 = 44100, //CD quality
            _48000 = 48000, //DAT / DVD / Film
        };
 

        public enum DSPBufferSize
        {
            _512 = 512,
            _1024 = 1024,
            _2048 = 2048,
            _4096 = 4096,
        };


        /// <summary>
        /// This creates, attaches and starts a new instance and returns it. The eventInstance
        /// argument is passed by value and only overwritten locally, so the caller must keep the
        /// returned instance to control or stop the sound later.
        /// </summary>
        public static FMOD.Studio.EventInstance PlayAttachedFmodEvent(FMOD.Studio.EventInstance eventInstance, string eventString, GameObject objectToPlayFrom, Rigidbody attachedRigidbody) {
            eventInstance = RuntimeManager.CreateInstance(eventString);
            RuntimeManager.AttachInstanceToGameObject(eventInstance, objectToPlayFrom.transform, attachedRigidbody);

            eventInstance.start();
            return eventInstance;
        }

        /// <summary>
        /// This works like the other overload, but the caller's eventInstance variable receives the
        /// new instance through ref. The return value is the parameter named paramName, fetched
        /// before start; paramInstance is passed by value, so the result reaches the caller only
        /// through the return.
        /// </summary>
        public static FMOD.Studio.ParameterInstance PlayAttachedFmodEvent(ref FMOD.Studio.EventInstance eventInstance, string eventString, GameObject objectToPlayFrom, Rigidbody attachedRigidbody, ParameterInstance paramInstance, string paramName)
        {
            eventInstance = RuntimeManager.CreateInstance(eventString);
            RuntimeManager.AttachInstanceToGameObject(eventInstance, objectToPlayFrom.transform, attachedRigidbody);

            eventInstance.getParameter(paramName, out paramInstance);
            eventInstance.start();
            return paramInstance;
        }


        /// <summary>
        /// This fires an untracked one-shot from the event path, so the sound cannot be stopped or
        /// changed afterwards. No position is given, so it plays at the default origin.
        /// </summary>
        public void PlayUISound(string sound) {
            RuntimeManager.PlayOneShot(sound);
        }
        

        // One instance for each snapshot, kept so that a Stop stops the one that was started.
        Dictionary<string, EventInstance> m_firedSnapshots = new Dictionary<string, EventInstance>();

        /// <summary>
        /// The snapshot instance is created the first time a path is seen and reused afterwards, so
        /// "Start" and a later "Stop" act on the same instance. stateToSet must be exactly "Start"
        /// or "Stop", case included. The default stop mode cuts the snapshot off at once instead of
        /// letting it fade out.
        /// </summary>
        public void ToggleMixerSnapshot(string snapshotName, string stateToSet, STOP_MODE stopMode = STOP_MODE.IMMEDIATE) {
            
            EventInstance firedEventSnapshot;
            // The instance is cached even when stateToSet turns out to be invalid, so a later
            // valid call reuses it.
            if (!m_firedSnapshots.TryGetValue(snapshotName, out firedEventSnapshot)) {
                firedEventSnapshot = m_firedSnapshots[snapshotName] = RuntimeManager.CreateInstance(snapshotName);
            }

            if(stateToSet == "Start") {
                firedEventSnapshot.start();
            } else if(stateToSet == "Stop") {
                firedEventSnapshot.stop(stopMode);
            } else {
                Debug.LogError("Mixer Snapshot state needs to be either 'Start' or 'Stop'");
            }
        }

        /// <summary>
        /// Play custom events in another script using: RaceBox_AudioManager.PlayFmodEventAttached(ref eventInstance, eventName, Gameobject, Rigidbody);
        /// </summary>

        public static void PlayFmodEventAttached(ref EventInstance eventInstance, string eventName, GameObject gameObject, Rigidbody rigidbody) {

            // Because eventInstance is passed by ref, the caller's variable now holds the new
            // instance. Any instance it held before is replaced without being stopped.
            eventInstance = RuntimeManager.CreateInstance(eventName);
            RuntimeManager.AttachInstanceToGameObject(eventInstance, gameObject.transform, rigidbody);

            eventInstance.start();
        }


        /// <summary>
        /// Grab FMOD parameters using: RaceBox_AudioManager.GetFmodParameter(eventInstance, eventName, out parameterToAssignTo, paramName)
        /// </summary>

        public static void GetFmodParameter(EventInstance eventInstance, string eventName, out ParameterInstance parameterToInstantiate, string paramName) {
            // This looks up paramName on the given instance and writes the handle to the out
            // argument, which the caller then uses to set the parameter's value.
            eventInstance.getParameter(paramName, out parameterToInstantiate);
        }


    }

} //End of namespace 
