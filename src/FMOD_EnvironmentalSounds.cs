/*
 * Drives a set of positional FMOD reverbs placed in the scene. Each reverb feeds one low-level
 * global reverb instance, and its send level on chosen Studio buses and its wet level follow the
 * local vehicle's distance. Start creates one Reverb3D per entry, gives entries reverb indices
 * counting up from 0, resolves each bus by path and pushes the Inspector reverb values into the
 * low-level system. On every frame that has a local vehicle, UpdateBusReverbSends recomputes the
 * send and wet level per bus, and OnDestroy releases the Reverb3D objects. Every entry needs
 * position assigned, because gizmos, Start and the updates all read it.
 */
using UnityEngine;
using Belberel.Audio;
using FMODUnity;
using FMOD.Studio;
using FMOD;

public class FMOD_EnvironmentalSounds : MonoBehaviour
{
    /// <summary>
    /// Cached by SceneProxy and filled on first access.
    /// </summary>
    LocalPlayerProxy m_sceneProxy;
    /// <summary>
    /// Each entry gets its own reverb instance index in Start, so the array order decides which
    /// low-level index each entry uses.
    /// </summary>
    public FMODPositionalReverb[] environmentReverbs = new FMODPositionalReverb[0];
    [System.Serializable]
    public class FMODPositionalReverb
    {
        public string name;
        /// <summary>
        /// Copied from position only in Start, so moving that Transform later does not move the
        /// Reverb3D.
        /// </summary>
        public VECTOR FMODposition;
        public Transform position;
        /// <summary>
        /// Radius in world units. It serves as the Reverb3D max distance, the gizmo radius, the
        /// inside test in UpdateBusReverbSends and the divisor for the normalised distance.
        /// </summary>
        public float size;
        /// <summary>
        /// Optional. When set, the distance used for the send is measured to this point instead of
        /// position, but the inside/outside test still uses position.
        /// </summary>
        public Transform centerPosition;
        public Reverb3D positionalReverb;
        /// <summary>
        /// Index passed to the low-level setReverbProperties calls, both on the system and on each
        /// bus channel group.
        /// </summary>
        public int localReverbInstance;
        public float distanceToPlayer;
        public Color sphereColor;

        [Header("Reverb Properties")]
        [Space(20)]
        public REVERB_PROPERTIES globalReverbProperties;
        [Range(0, 20000)]
        public float decayTime = 1500.0f;
        [Range(0, 300)]
        public float earlyDelay = 7.0f;
        [Range(0, 100)]
        public float lateDelay = 11.0f;
        [Range(20, 20000)]
        public float HFReference = 5000.0f;
        [Range(10, 100)]
        public float HFDecay = 50.0f;
        [Range(0, 100)]
        public float diffusion = 100.0f;
        [Range(0, 100)]
        public float density = 100.0f;
        [Range(20, 1000)]
        public float lowShelfFreq = 250.0f;
        [Range(-36, 12)]
        public float lowShelfGain = 0.0f;
        [Range(20, 20000)]
        public float highCut = 20000.0f;
        [Range(0, 100)]
        public float earlyVsLate = 50.0f;
        [Range(-80, 20)]
        public float wetLevel = -6.0f;

        [HideInInspector]
        public float initialWetLevel;
        /// <summary>
        /// Maps the send value (0..1) to an attenuation amount, clamped to 0..1: an output of 0
        /// keeps initialWetLevel and 1 gives -80 dB.
        /// </summary>
        public AnimationCurve distanceAttenuation;
        /// <summary>
        /// All three are written in UpdateBusReverbSends. curveDebug holds the last wet level and
        /// distanceDebug the raw distance to position. reverbCenterDistanceDebug is read back there
        /// to compute the send, so it is more than a display value.
        /// </summary>
        public float curveDebug;
        public float distanceDebug;
        public float reverbCenterDistanceDebug;

        /// <summary>
        /// Studio buses whose channel groups send into this reverb. An entry with none is never
        /// updated after Start.
        /// </summary>
        public BusReverbSend[] bussesToSend = new BusReverbSend[0];
    }

    [System.Serializable]
    public class BusReverbSend
    {
        /// <summary>
        /// Studio bus path, resolved with RuntimeManager.GetBus in Start.
        /// </summary>
        public string busName;
        public FMOD.Studio.Bus busInstance;
        [Range(0, 1)]
        public float sendAmountMultiplier;
        /// <summary>
        /// Fetched again from the bus on every update before the send is set.
        /// </summary>
        public FMOD.ChannelGroup busChannelGroup;
        /// <summary>
        /// Last send written. It is read back when the vehicle is outside the reverb radius.
        /// </summary>
        public float sendValue;
    }

    /// <summary>
    /// Searches the scene with FindObjectOfType only while no live proxy is cached. Unity's null
    /// check also treats a destroyed proxy as missing, which triggers a new search.
    /// </summary>
    public LocalPlayerProxy SceneProxy
    {
        get
        {
            if (!m_sceneProxy)
            {
                m_sceneProxy = FindObjectOfType<LocalPlayerProxy>();
            }
            return m_sceneProxy;
        }
    }

    private bool readyToUpdateBusses;
    int reverbInstanceID;

    /// <summary>
    /// Editor preview of each reverb's radius around position, drawn in its sphereColor.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        for(int i = 0; i<environmentReverbs.Length; i++)
        {
            Gizmos.color = environmentReverbs[i].sphereColor;
            Gizmos.DrawWireSphere(environmentReverbs[i].position.position, environmentReverbs[i].size);
        }
    }

    /// <summary>
    /// For each entry it resolves the bus handles, creates a Reverb3D, takes the next reverb index,
    /// then builds and applies the properties. reverbInstanceID keeps counting across entries.
    /// </summary>
    void Start()
    {
        for(int i = 0; i<environmentReverbs.Length; i++)
        {
           for (int j = 0; j < environmentReverbs[i].bussesToSend.Length; j++)
            {
                environmentReverbs[i].bussesToSend[j].busInstance = RuntimeManager.GetBus(environmentReverbs[i].bussesToSend[j].busName);
            }

            // Uses the low-level system held by RaceBox_AudioManager.raceboxAudioManager, which
            // must already exist when Start runs.
            RaceBox_AudioManager.raceboxAudioManager.fmodLowLevelSystem.createReverb3D(out environmentReverbs[i].positionalReverb);

            // Sequential index: the first entry gets 0, the second 1, and so on.
            environmentReverbs[i].localReverbInstance = reverbInstanceID;
            reverbInstanceID++;

            environmentReverbs[i].FMODposition.x = environmentReverbs[i].position.position.x;
            environmentReverbs[i].FMODposition.y = environmentReverbs[i].position.position.y;
            environmentReverbs[i].FMODposition.z = environmentReverbs[i].position.position.z;

            environmentReverbs[i].globalReverbProperties.DecayTime = environmentReverbs[i].decayTime;
            environmentReverbs[i].globalReverbProperties.EarlyDelay = environmentReverbs[i].earlyDelay;
            environmentReverbs[i].globalReverbProperties.LateDelay = environmentReverbs[i].lateDelay;
            environmentReverbs[i].globalReverbProperties.HFReference = environmentReverbs[i].HFReference;
            environmentReverbs[i].globalReverbProperties.HFDecayRatio = environmentReverbs[i].HFDecay;
            environmentReverbs[i].globalReverbProperties.Diffusion = environmentReverbs[i].diffusion;
            environmentReverbs[i].globalReverbProperties.Density = environmentReverbs[i].density;
            environmentReverbs[i].globalReverbProperties.LowShelfFrequency = environmentReverbs[i].lowShelfFreq;
            environmentReverbs[i].globalReverbProperties.LowShelfGain = environmentReverbs[i].lowShelfGain;
            environmentReverbs[i].globalReverbProperties.HighCut = environmentReverbs[i].highCut;
            environmentReverbs[i].globalReverbProperties.EarlyLateMix = environmentReverbs[i].earlyVsLate;
            environmentReverbs[i].globalReverbProperties.Density = environmentReverbs[i].density;
            environmentReverbs[i].globalReverbProperties.WetLevel = environmentReverbs[i].wetLevel;

            // A min distance of 0 and a max distance of size give the Reverb3D a spherical zone
            // around the copied position.
            environmentReverbs[i].positionalReverb.set3DAttributes(ref environmentReverbs[i].FMODposition, 0, environmentReverbs[i].size);

            // Writes the assembled properties to the system's global reverb instance at this
            // entry's index.
            RaceBox_AudioManager.raceboxAudioManager.fmodLowLevelSystem.setReverbProperties(environmentReverbs[i].localReverbInstance, ref environmentReverbs[i].globalReverbProperties);

            for (int k = 0; k < environmentReverbs[i].bussesToSend.Length; k++)
            {
                environmentReverbs[i].initialWetLevel = environmentReverbs[i].wetLevel;
            }
        }
    }

    /// <summary>
    /// For each bus of each reverb, turns the vehicle's distance into a send level and a wet level,
    /// then applies both. Example: with size 20 and the vehicle 5 units from the reference point,
    /// the normalised distance is 0.25 and the send is (1 - 0.25) times the multiplier, so 0.75
    /// with a multiplier of 1.
    /// </summary>
    void UpdateBusReverbSends(GameObject localVehicle)
    {
        foreach (var environmentReverb in environmentReverbs)
        {
            for (int i = 0; i < environmentReverb.bussesToSend.Length; i++)
            {
                Vector3 reverbPosition = environmentReverb.position.position;

                if (environmentReverb.centerPosition != null)
                {
                    reverbPosition = environmentReverb.centerPosition.position;
                }

                // Mathf.Lerp clamps its third argument to 0..1, so this is distance / size limited
                // to 0..1. For example, 5 units at size 20 gives 0.25, and any distance at or
                // beyond the radius gives 1.
                float distanceToCenter = Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp(Vector3.Distance(reverbPosition, localVehicle.transform.position) / environmentReverb.size, 0.0f, environmentReverb.size));

                // Inside the radius around position, the normalised distance is used directly.
                // Outside it, the value is interpolated from the previous send toward 1 using the
                // raw distance as the factor, and that factor reaches 1 at any distance of 1 unit
                // or more.
                if (Vector3.Distance(environmentReverb.position.position, localVehicle.transform.position) <= environmentReverb.size)
                {
                    environmentReverb.reverbCenterDistanceDebug = distanceToCenter;
                }
                else
                {
                    environmentReverb.reverbCenterDistanceDebug = Mathf.Lerp(environmentReverb.bussesToSend[i].sendValue, 1.0f, Vector3.Distance(environmentReverb.position.position, localVehicle.transform.position));
                    environmentReverb.globalReverbProperties.WetLevel = Mathf.Lerp(environmentReverb.wetLevel, -80, Vector3.Distance(environmentReverb.position.position, localVehicle.transform.position));
                }

                environmentReverb.distanceDebug = Vector3.Distance(environmentReverb.position.position, localVehicle.transform.position);

                // A normalised distance of 1 gives a send of 0, and a distance of 0 gives the full
                // multiplier.
                float sendValue = (1 - environmentReverb.reverbCenterDistanceDebug) * (1.0f * environmentReverb.bussesToSend[i].sendAmountMultiplier);

                // A curve output of 0 keeps initialWetLevel and 1 drops to -80 dB. For example,
                // initialWetLevel -6 with a curve value of 0.5 gives -43 dB.
                float wetLevelFromDistance = Mathf.Lerp(-80, environmentReverb.initialWetLevel, (1 - Mathf.Clamp01(environmentReverb.distanceAttenuation.Evaluate(sendValue))));

                // Same clamp as distanceToCenter, but measured to position. It is not read again
                // in this method.
                environmentReverb.distanceToPlayer = Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp(environmentReverb.distanceDebug / environmentReverb.size, 0.0f, environmentReverb.size));

                // The channel group is requested every frame and stored in the bus entry before
                // its send is set.
                environmentReverb.bussesToSend[i].busInstance.getChannelGroup(out environmentReverb.bussesToSend[i].busChannelGroup);               
                environmentReverb.bussesToSend[i].busChannelGroup.setReverbProperties(environmentReverb.localReverbInstance, sendValue);
                environmentReverb.globalReverbProperties.WetLevel = wetLevelFromDistance;
                // The whole property set is applied again, because the low-level call takes the
                // full structure, not just the wet level.
                RaceBox_AudioManager.raceboxAudioManager.fmodLowLevelSystem.setReverbProperties(environmentReverb.localReverbInstance, ref environmentReverb.globalReverbProperties);

                environmentReverb.bussesToSend[i].sendValue = sendValue;

                environmentReverb.curveDebug = wetLevelFromDistance;
            }
        }
    }

    /// <summary>
    /// Sends are updated only on frames where the proxy reports a local vehicle.
    /// </summary>
    void Update()
    {
        if (SceneProxy.LocalVehicle){
            UpdateBusReverbSends(SceneProxy.LocalVehicle);
        }    
    }

    private void OnDestroy()
    {
        foreach(var environmentReverb in environmentReverbs)
        {
            environmentReverb.positionalReverb.release();
        }
    }
}
