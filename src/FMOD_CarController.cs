/*
 * Drives a car's FMOD Studio audio from its VehicleDrive, VehicleEffects and VehicleCollision
 * state. StartFmodEvents picks the first-person or third-person engine, sand-skidding, impact and
 * landing events and engine bus, depending on whether the car is local and on treatAs3pCar. It
 * starts the engine and skid instances, plus a bus-effect snapshot on the first-person path. Each
 * Update feeds RPM, load, grounding, skidding, de-skidding and acceleration parameters, meters the
 * engine bus to drive a filtering parameter, attenuates remote cars by distance and restarts
 * stopped instances. Collision callbacks fire one-shot impact and landing events, and OnDisable
 * stops the long-lived instances, which OnEnable recreates after the first Start.
 */
using System;
using FMODUnity;
using Belberel.Audio;
using Belberel.Quickplay;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class FMOD_CarController : MonoBehaviour
{
    public StudioListener FMODListener;
    /// <summary>
    /// Filled each frame from the metering DSP on the engine bus; GetFmodBusOutputMetering averages
    /// its per-channel peak levels.
    /// </summary>
    public FMOD.DSP_METERING_INFO output;

    public VehicleEffects vehicleEffectsParameters;

    private float frontAngle;
    private float rpm;
    private float load;
    private float drifting;

    /// <summary>
    /// Drift counts as easing off once RelativeDriftFrac falls below this fraction of the recent
    /// peak; with 0.9 and a peak of 0.8, that is below 0.72.
    /// </summary>
    [Space(10)] [Header("Audio drive settings")] [Tooltip("Percentage threshold to track if to update drifting audio param")] [Range(0,1)]  public float driftVelocityThresholdPercentage = 0.9f;
    /// <summary>
    /// 0.3 is divided by this to give the fall rate, in drift fraction per second, above which
    /// deSkidding is set; the default 0.313 gives about 0.958.
    /// </summary>
    [Tooltip("Multiplier treshhold to track drifting acceleration / deacceleration")] [Range(0,1)] public float driftingTimeTreshhold = 0.313f;
    /// <summary>
    /// Scales the metered engine-bus level before it becomes the filteringFluct snapshot parameter.
    /// </summary>
    [Range(0,1)] [Tooltip("Multiplier for driving filtering EQ over RPM value")] public float engineFluctuationsDepth = 0.5f;
    /// <summary>
    /// Distance at which a remote car reaches its full attenuation; the distance to the local car
    /// is divided by this before interpolating.
    /// </summary>
    public float maxDistanceAttenuationRange = 20;
    
    [Space(10)][Header("Events")] [EventRef] public string localEngineEventString;
    private FMOD.Studio.EventInstance localEngineEvent;

    [EventRef] public string remoteEngineEventString;
    private FMOD.Studio.EventInstance remoteEngineEvent;

    [EventRef] public string localImpactsEventString;
    private FMOD.Studio.EventInstance localImpactsEvent;
    [EventRef] public string remoteImpactsEventString;
    private FMOD.Studio.EventInstance remoteImpactsEvent;

    [Space(10)][Header("Debugging")]
    public bool treatAs3pCar = false;
    public float distanceToPlayer;
    /// <summary>
    /// For remote cars FMOD_CrowdControl writes this every frame; a value from 0 down to -80 is
    /// mapped to a 0..1 attenuation ceiling.
    /// </summary>
    public float maxDistanceAttenuationVolume;
    public float compressionDebug;
    public float fluctDebug;
    public float lastGroundImpactDebug;
    public float lastWallImpactDebug;

    [HideInInspector] public FMOD.Studio.EventInstance vehicleEngineEventInstance;
    [HideInInspector] public FMOD.Studio.EventInstance vehicleSandDriftingEventInstance;
    [HideInInspector] public FMOD.Studio.EventInstance vehicleImpactsEventInstance;
    private FMOD.Studio.EventInstance thirdPersonCarAttenuationSnapshot;

    
    private QuickplaySlot Slot
    {
        get { return this.GetComponent<QuickplaySlot>() ? this.GetComponent<QuickplaySlot>().LobbyPlayer.GetComponent<QuickplaySlot>() : null; }
    }
    /// <summary>
    /// These properties query components on each access, and VehicleDrive starts from
    /// vehicleSkinRoot, so none of them can be read before OnEnable assigns it.
    /// </summary>
    private VehicleDrive VehicleDrive { get { return this.vehicleSkinRoot.GetComponentInParent<VehicleDrive>();} }
    private LocalPlayerProxy SceneProxy { get { return this.VehicleDrive.SceneProxy; } }
    private Rigidbody carRigidbody { get { return this.VehicleDrive.GetComponentInParent<Rigidbody>(); } }
    private VehicleCollision VehicleCollisionScript { get { return this.VehicleDrive.GetComponent<VehicleCollision>(); } }

    /// <summary>
    /// Chosen by StartFmodEvents for the first-person or third-person path; the collision handlers
    /// create a fresh instance from them for every hit.
    /// </summary>
    private string vehicleLandingEventInstanceString;
    private string vehicleImpactsEventString;

    private FMOD.Studio.Bus carEngineBus;
    public FMOD.ChannelGroup engineBusChannelGroup;
    public FMOD.DSP dsp;
    private FMOD.Studio.EventInstance carEngineBusEffectSnapshot;

    private float lastDriftingVelo;
    private float currDriftingVelo;
    /// <summary>
    /// Peak RelativeDriftFrac and the time it was reached; Update resets both to 0 after each
    /// de-skidding check, so tracking restarts from the current value.
    /// </summary>
    float m_maxDriftVelo = 0f; //max drifiting velo
    float m_maxDriftTime = 0f; //time of the max drifting velo

    private FMOD_MusicManager musicManager;
    FMOD_BankManager bankManager;
    private GameObject vehicleSkinRoot;

    /// <summary>
    /// Set once the engine bus's channel group is available and the metering DSP is attached;
    /// StartFmodEvents clears it so the setup repeats after re-enabling.
    /// </summary>
    bool m_hasGroupChannel;
    /// <summary>
    /// True until Start has started the events; OnEnable starts them itself only when this is
    /// false, because on the first enable Start does it, and if Start's attempt throws it stays
    /// true so later enables start nothing.
    /// </summary>
    bool waitingToStart = true;


    private void OnEnable()
    {
        // Must come first: VehicleDrive and every property built on it are found from
        // vehicleSkinRoot.
        vehicleSkinRoot   = GetComponentInParent<VehicleSkin>().gameObject;
        if (vehicleSkinRoot == null) { Debug.LogError("Missing car prefab on " + gameObject); }
        else { Debug.Log("Vehicle found!"); }
        
        
        musicManager = FindObjectOfType<FMOD_MusicManager>();
        bankManager = GetComponent<FMOD_BankManager>();

        if (!waitingToStart)
        {
            StartFmodEvents(); // released by OnDisable
        }
    }

    private void Start()
    {
        if (FMODListener == null)
        {
            FMODListener = RaceBox_AudioManager.raceboxAudioManager.mainFMODListener;
            Debug.LogWarning("Added FMOD Listener on: " + gameObject);
        }

        if (carRigidbody == null)
        {
            Debug.LogError("No rigidbody found");
        }

        if (VehicleCollisionScript) // VehicleCollisionScript can be null in 3P
        {
            // init ground callback
            VehicleCollisionScript.Ground.OnEnter.AddListener(() =>
            {
                OnCollisionGround();
            });
            
            // when in 1p, init wall and vehicle side/rear callback
            if (this.VehicleDrive.IsLocalOrSinglePlayer)
            {
                // Walls trigger on both entering and staying in contact, so a sustained scrape
                // fires repeated impact events; wall and opponent hits are only heard for the
                // local car.
                VehicleCollisionScript.Wall.OnEnter.AddListener(() => { OnCollisionWall(); });
                VehicleCollisionScript.Wall.OnStay.AddListener(() => { OnCollisionWall(); });
                VehicleCollisionScript.Opponent.OnEnter.AddListener(() => { OnCollisionOpponent(); });
            }
        }

        output = new FMOD.DSP_METERING_INFO();
        
        if (waitingToStart == true)
        {
            try
            {
                // If this throws, waitingToStart stays true and the failure is logged rather than
                // ending Start.
                StartFmodEvents();
                waitingToStart = false;
            }
            catch
            {
                Debug.LogError("FMOD Bank for "+ gameObject.name + "failed to load, audio for this car will not play");
            }
        }
    }

    void StartFmodEvents()
    {
        // First-person sounds need a local or single-player car not forced into third-person mode
        // by treatAs3pCar; every other car takes the remote branch.
        if (this.VehicleDrive.IsLocalOrSinglePlayer && treatAs3pCar == false)
        {
            //--1st--
            vehicleEngineEventInstance = RuntimeManager.CreateInstance(localEngineEventString);

            vehicleSandDriftingEventInstance = RuntimeManager.CreateInstance("event:/Environmental/1P_skidding_sand_debris");

            vehicleImpactsEventString = localImpactsEventString;

            vehicleLandingEventInstanceString = "event:/Car Heirarchy/Impacts/1p_Car_Landing";

            
            carEngineBus = RuntimeManager.GetBus("bus:/SFXGroupBus/1pCarsGroupBus/1pCarsEngine");
            carEngineBusEffectSnapshot = RuntimeManager.CreateInstance("event:/Snapshot-Events/1P_Car_Bus_Effect_Snapshot");
            // The snapshot exists only on this path; GetFmodBusOutputMetering sets its
            // filteringFluct parameter.
            RuntimeManager.AttachInstanceToGameObject(carEngineBusEffectSnapshot, gameObject.transform, carRigidbody);
            carEngineBusEffectSnapshot.start();
        }
        else
        {
            //--3rd--
            vehicleEngineEventInstance = RuntimeManager.CreateInstance(remoteEngineEventString);

            vehicleSandDriftingEventInstance = RuntimeManager.CreateInstance("event:/Environmental/3P_skidding_sand_debris");

            vehicleImpactsEventString = remoteImpactsEventString;

            vehicleLandingEventInstanceString = "event:/Car Heirarchy/Impacts/3p_Car_Landing";
            
            carEngineBus = RuntimeManager.GetBus("bus:/SFXGroupBus/3pCarsBus/3pCarsEngine");
        }

        // Attaching to the transform and rigidbody makes both looping instances follow the car's
        // position.
        RuntimeManager.AttachInstanceToGameObject(vehicleEngineEventInstance, gameObject.transform, carRigidbody);
        RuntimeManager.AttachInstanceToGameObject(vehicleSandDriftingEventInstance, gameObject.transform, carRigidbody);

        vehicleEngineEventInstance.start();
        vehicleSandDriftingEventInstance.start();

        // Makes Update attach the metering DSP again to the channel group of the bus chosen above.
        m_hasGroupChannel = false;
    }

    /// <summary>
    /// Adds dsp to the engine bus channel group at index -1 and reads back the DSP at that index
    /// into the field. It then enables input and output metering so getMeteringInfo returns peak
    /// levels.
    /// </summary>
    void SetupFmodChannelGroup()
    {
        engineBusChannelGroup.addDSP(-1, dsp);
        engineBusChannelGroup.getDSP(-1, out dsp);
        dsp.setMeteringEnabled(true, true);
        dsp.setActive(true);
    }

    /// <summary>
    /// filteringFluct is clamp01(average peak) × depth × clamp01(DriveVeloFrac) × 5; for example, a
    /// peak of 0.4, depth 0.5 and speed 0.8 give 0.8. fluctDebug is the same value without the ×5.
    /// </summary>
    void GetFmodBusOutputMetering()
    {
        float avgSampleOutputMetering = 0f;
        dsp.getMeteringInfo(System.IntPtr.Zero, out output);
        for (int i = 0; i < output.numchannels; i++)
        {
            avgSampleOutputMetering += output.peaklevel[i];
        }
        // The guard avoids dividing by zero when the DSP reports no channels, leaving the average
        // at 0.
        if (output.numchannels > 0)
        {
            avgSampleOutputMetering /= output.numchannels;
        }
       
        // set param
        carEngineBusEffectSnapshot.setParameterValue("filteringFluct",Mathf.Clamp(avgSampleOutputMetering, 0, 1) * (engineFluctuationsDepth * Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac) * 5));
        fluctDebug = Mathf.Clamp(avgSampleOutputMetering, -1, 1) * (engineFluctuationsDepth * Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac));
    }
      
    void Update()
    {
        FMOD.Studio.PLAYBACK_STATE enginePlaybackState;
        vehicleEngineEventInstance.getPlaybackState(out enginePlaybackState);

        FMOD.Studio.PLAYBACK_STATE driftingPlaybackState;
        vehicleSandDriftingEventInstance.getPlaybackState(out driftingPlaybackState);

        var vehicleDrive = this.VehicleDrive;
        var isTouchingGround = vehicleDrive.TouchingGround;

        // forward.y is the sine of the car's pitch, so asin gives the nose-up angle in degrees and
        // dividing by 90 maps it to -1..1; a 30° climb gives forward.y 0.5 and a value of about
        // 0.33.
        var wallAngle = Mathf.Rad2Deg * Mathf.Asin(vehicleDrive.transform.forward.y);
        var wallAngleNormalized = wallAngle / 90;
        var wallAngleClamped   = Mathf.Clamp(wallAngleNormalized, -1, 1);

        frontAngle = wallAngleClamped;
        // Mathf.Lerp(0, 1, x) clamps DriveVeloFrac into 0..1; the same pattern is used for every
        // RPM and impact value below.
        rpm = Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac);  
        // The bus may not have a channel group yet, so this is polled every frame until it returns
        // OK, and the setup then runs once.
        FMOD.RESULT result = carEngineBus.getChannelGroup(out engineBusChannelGroup);
        if (result == FMOD.RESULT.OK && m_hasGroupChannel == false)
        {
            SetupFmodChannelGroup();
            m_hasGroupChannel = true;
        }

        if (m_hasGroupChannel)
        {
            GetFmodBusOutputMetering();
        }

        if (SceneProxy != null && SceneProxy.LocalVehicle != null)
        {
            if (!vehicleDrive.IsLocalOrSinglePlayer)
            {
                // Maps the crowd-control volume to 0..1 (0 dB gives 0, -80 dB gives 1) as the
                // largest attenuation, then lerps toward it by distance over
                // maxDistanceAttenuationRange. With -40 dB and a range of 20, a car 10 away gets
                // 0.25 and one 40 away is capped at 0.5.
                var clampedAtt = Mathf.Clamp01(Mathf.InverseLerp(0f, -80f, maxDistanceAttenuationVolume));
                Vector3 pos1 = gameObject.transform.position;
                Vector3 pos2 = SceneProxy.LocalVehicle.transform.position;
                float posDistance = Vector3.Distance(pos1, pos2);
                float clampedDist = Mathf.Lerp(0, clampedAtt, Mathf.Clamp(posDistance / maxDistanceAttenuationRange, 0, maxDistanceAttenuationRange));

                vehicleEngineEventInstance.setParameterValue("distanceToPlayer", clampedDist);
                vehicleSandDriftingEventInstance.setParameterValue("distanceToPlayer", clampedDist);
                distanceToPlayer = clampedDist;

                // Remote instances that have stopped are started again on the same handles.
                if (enginePlaybackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    vehicleEngineEventInstance.start();
                    Debug.Log("Event: " + remoteEngineEventString + " was stopped and started again!");
                }

                if (driftingPlaybackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    vehicleSandDriftingEventInstance.start();
                    Debug.Log("Event: event:/Environmental/3P_skidding_sand_debris was stopped and started again!");
                }
            }
            else if (treatAs3pCar)
            {
                // A local car forced into third-person mode gets the same distance value, but only
                // on its engine and without restarts.
                var clampedAtt = Mathf.InverseLerp(0f, -80f, maxDistanceAttenuationVolume);
                Vector3 pos1 = gameObject.transform.position;
                Vector3 pos2 = SceneProxy.LocalVehicle.transform.position;
                float posDistance = Vector3.Distance(pos1, pos2);
                float clampedDist = Mathf.Lerp(0, clampedAtt, Mathf.Clamp(posDistance / maxDistanceAttenuationRange, 0, maxDistanceAttenuationRange));

                vehicleEngineEventInstance.setParameterValue("distanceToPlayer", clampedDist);
                distanceToPlayer = clampedDist;
            }
            else
            {
                // The local car's looping instances are restarted if anything has stopped them.
                if (enginePlaybackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    vehicleEngineEventInstance.start();
                    Debug.Log("Event: event:/Car Heirarchy/1st Person/1P_Car_Engine_Master_Struct was stopped and started again!");
                }

                if (driftingPlaybackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    vehicleSandDriftingEventInstance.start();
                    Debug.Log("Event: event:/Environmental/1P_skidding_sand_debris was stopped and started again!");
                }
            }  
        }
        // set FMOD parameters

        if (!isTouchingGround)
        {
            // Airborne: the engine gets isGrounded 0 and Load -1 and skidding is silenced, while
            // RPM still follows speed.
            vehicleEngineEventInstance.setParameterValue("isGrounded", 0f);
            vehicleEngineEventInstance.setParameterValue("Load", -1f);
            vehicleSandDriftingEventInstance.setParameterValue("skiddingAmt", 0);
            vehicleEngineEventInstance.setParameterValue("RPM", Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac));
        }
        else
        {
            
            vehicleEngineEventInstance.setParameterValue("isGrounded", 1f);
            // On the ground Load is the pitch value computed above, so climbs raise it and
            // descents lower it.
            vehicleEngineEventInstance.setParameterValue("Load", wallAngleClamped);
            vehicleSandDriftingEventInstance.setParameterValue("RPM", Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac));
            vehicleEngineEventInstance.setParameterValue("RPM", Mathf.Lerp(0, 1, vehicleEffectsParameters.DriveVeloFrac));
            vehicleSandDriftingEventInstance.setParameterValue("skiddingAmt", vehicleEffectsParameters.RelativeDriftFrac);
        }

        currDriftingVelo = vehicleEffectsParameters.RelativeDriftFrac;
        // Using >= moves the peak time forward while drift holds at the peak.
        if (currDriftingVelo >= m_maxDriftVelo)
        {
            m_maxDriftVelo = currDriftingVelo;
            m_maxDriftTime = Time.time;
        }

        var driftingAccelerationThreshold = 0.3f / driftingTimeTreshhold;


        // Once drift drops below the threshold share of the peak, the average fall rate since the
        // peak decides deSkidding. For example, a peak of 0.8 at t=10 and 0.6 at t=10.2 give
        // 0.2/0.2 = 1.0 per second, above 0.958, so deSkidding is 1 if the car is grounded.
        if (currDriftingVelo< (driftVelocityThresholdPercentage * m_maxDriftVelo))
        {
            float timeOfDescent = Time.time - m_maxDriftTime;
            float deltaDriftingVelo = m_maxDriftVelo - currDriftingVelo;

            float driftingDescentRate = deltaDriftingVelo / timeOfDescent;

            if (driftingDescentRate > driftingAccelerationThreshold && isTouchingGround)
            {
                vehicleSandDriftingEventInstance.setParameterValue("deSkidding", 1);
            }
            else
            {
                vehicleSandDriftingEventInstance.setParameterValue("deSkidding", 0);
            }
            // Resetting makes the next frame's value the new peak, so each drop is judged once.
            m_maxDriftVelo = 0;
            m_maxDriftTime = 0;
        }


        // set 1st person engine parameters based on gaz button
        if (vehicleDrive.Drive == true && vehicleDrive.IsLocalOrSinglePlayer)
        {
            vehicleEngineEventInstance.setParameterValue("isAccelerating", 1f);
            if (musicManager != null)
            {
                musicManager.isDriving = true;
            }
        }
        else if (vehicleDrive.Drive == false && vehicleDrive.IsLocalOrSinglePlayer)
        {
            vehicleEngineEventInstance.setParameterValue("isAccelerating", 0f);
            if (musicManager != null)
            {
                musicManager.isDriving = false;
            }                
        }               
    }

    /// <summary>
    /// impactForce is the ground impulse fraction clamped to 0..1. The skiddingAmt of 0.5 lasts
    /// only until the next Update, which rewrites skiddingAmt every frame.
    /// </summary>
    void OnCollisionGround()
    {
        float collisionForce = VehicleCollisionScript.GetImpulseFrac(VehicleCollision.CollisionType.Ground);
        lastGroundImpactDebug = collisionForce;
        FMOD.Studio.EventInstance newVehicleLandingEvent = RuntimeManager.CreateInstance(vehicleLandingEventInstanceString);
        RuntimeManager.AttachInstanceToGameObject(newVehicleLandingEvent, gameObject.transform, carRigidbody);

        newVehicleLandingEvent.setParameterValue("impactForce", Mathf.Lerp(0, 1, collisionForce));
        newVehicleLandingEvent.start();
        // Releasing right after start lets the one-shot play to its end and then be freed, so no
        // handle is kept.
        newVehicleLandingEvent.release();

        // setting Drifting particle to happen
        vehicleSandDriftingEventInstance.setParameterValue("skiddingAmt", 0.5f);

        Debug.Log("Hit Ground!");
    }

    /// <summary>
    /// Plays the same one-shot wall impact as OnCollisionWall.
    /// </summary>
    void OnCollisionContinuous()
    {
        float collisionForce = VehicleCollisionScript.GetImpulseFrac(VehicleCollision.CollisionType.Wall);
        lastWallImpactDebug = collisionForce;
        FMOD.Studio.EventInstance impactEvent = RuntimeManager.CreateInstance(vehicleImpactsEventString);
        RuntimeManager.AttachInstanceToGameObject(impactEvent, gameObject.transform, carRigidbody);
        impactEvent.setParameterValue("impactForce", Mathf.Lerp(0, 1, collisionForce));
        impactEvent.start();
        impactEvent.release();
    }

    void OnCollisionWall()
    {
        float collisionForce = VehicleCollisionScript.GetImpulseFrac(VehicleCollision.CollisionType.Wall);
        lastWallImpactDebug = collisionForce;
        FMOD.Studio.EventInstance impactEvent = RuntimeManager.CreateInstance(vehicleImpactsEventString);
        RuntimeManager.AttachInstanceToGameObject(impactEvent, gameObject.transform, carRigidbody);
        impactEvent.setParameterValue("impactForce", Mathf.Lerp(0, 1, collisionForce));
        impactEvent.start();
        impactEvent.release();
    }

    void OnCollisionOpponent()
    {
        // Opponent hits use the opponent impulse but share lastWallImpactDebug and the impact
        // event chosen for walls.
        float collisionForce = VehicleCollisionScript.GetImpulseFrac(VehicleCollision.CollisionType.Opponent);
        lastWallImpactDebug = collisionForce;
        FMOD.Studio.EventInstance impactEvent = RuntimeManager.CreateInstance(vehicleImpactsEventString);
        RuntimeManager.AttachInstanceToGameObject(impactEvent, gameObject.transform, carRigidbody);
        impactEvent.setParameterValue("impactForce", Mathf.Lerp(0, 1, collisionForce));
        impactEvent.start();
        impactEvent.release();
        Debug.Log("Hit Opponent!");
    }

    /// <summary>
    /// Stops the engine, skid and snapshot instances immediately and releases them; OnEnable calls
    /// StartFmodEvents to create new ones.
    /// </summary>
    void StopAllSounds()
    {
        vehicleEngineEventInstance.release();
        vehicleEngineEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        vehicleSandDriftingEventInstance.release();
        vehicleSandDriftingEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);


        carEngineBusEffectSnapshot.release();
        carEngineBusEffectSnapshot.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

    }

    void OnDisable()
    {
        StopAllSounds();
    }
}
