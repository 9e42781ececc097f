using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;  //match namespace uses whatsits from here
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

// Provides single point of reference for the local player when accessing objects
// EG When UI needs speed or nitro or something, it can get it via here rather than different ways for single player net games
public partial class LocalPlayerProxy : MonoBehaviour
{
    public ARSession AR;
    public QuickplayManager NetMan;
    public NetworkTimeSync TimeSync;
    public PlayerProfile LocalPlayerProfile;
    public LapAndPosition m_activeLapAndPosition;
    public PowerUI m_activePowerUI; //better than getpowers method, assigned main power panel that 'should' be the local player in quickplay
    public RaceTime LocalRaceTime;
    public TrackManager LocalTrackManager;
    public PackResourceManager PackResManager;
    public KryptoKittyManager KittyManager;
    public BlockchainManager BlockchainManager;
    public OffscreenIndicator LocalVehicleIndicator;
    public OffscreenIndicator LocalCheckpointIndicator;

    private VehicleDrive m_localVehicleDrive;
    private GameObject m_localVehicle;
    private VehicleLapProgress m_localVehicleProgress;

    public LapAndPosition ActiveLapAndPosition
    {
        get { return m_activeLapAndPosition; }
        set { m_activeLapAndPosition = value; }
    }

    public PowerUI ActivePowerUI { get { return m_activePowerUI; } set { m_activePowerUI = value; } }

    public GameObject LocalVehicle
    {
        get
        {
            return m_localVehicle;
        }
        set
        {
            m_timeoutUpdateCount = 0;
            if (value == m_localVehicle)
            {
                return;
            }

            if (value != null)
            {
                if (value.GetComponent<AIControl>())
                {
                    return; //no ai cars in pop transitions pls
                }

                m_drivePressAmount = 0;
                m_localVehicle = value;
                m_localVehicleDrive = m_localVehicle.GetComponent<VehicleDrive>();
                m_localVehicleProgress = m_localVehicle.GetComponent<VehicleLapProgress>();
            }
            else
            {
                Debug.Log("[LPP] LocalVehicle Cleared!");
                m_localVehicle = null;
                m_localVehicleDrive = null;
                m_localVehicleProgress = null;
            }
        }
    }

    private void OnEnable()
    {
        if (!PackResManager)
        {
            PackResManager = FindObjectOfType<PackResourceManager>();
        }
    }

    public int m_drivePressAmount = 0;

    //request a drive power 'change'
    //we let this piggyback off network synced driving
    //if its our local vehicle, we will push it locally that the driving state has changed
    //local vehicle's driving is synced over network, so they will receieve updated driving to push
    //  locally on their end
    public void DrivePressed()
    {
        if (m_localVehicle == null)
        {
            return;
        }

        m_drivePressAmount++;
        m_localVehicleDrive.DrivePressed();
    }

    public void DriveReleased()
    {
        if (m_localVehicle == null)
        {
            return;
        }

        m_drivePressAmount--;
        if (m_drivePressAmount == 0) //let all buttons be unique in value
        {
            m_localVehicleDrive.DriveReleased();
        }
        else if (m_drivePressAmount < 0)
        {
            m_drivePressAmount = 0;
            m_localVehicleDrive.DriveReleased();
        }
    }

    private int m_timeoutUpdateCount;
    public int ClearTimeoutUpdateCount = 5;

    private void Start()
    {
        m_timeoutUpdateCount = 0;
    }
    private void Update()
    {
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            if (!SceneManager.GetSceneAt(i).isLoaded)
            {
                return; //scene is in the middle of loading, we need to hold off on going until its finished
            }
        }

        m_timeoutUpdateCount++;
        if (m_timeoutUpdateCount > ClearTimeoutUpdateCount)
        {
            LocalVehicle = null;
        }

        if (m_localVehicle != null)
        {
            if (LocalVehicleIndicator)
            {
                LocalVehicleIndicator.ObjectToTrack = m_localVehicle.transform;
            }

            if (LocalCheckpointIndicator)
            {
                VehicleLapProgress vlp = m_localVehicle.GetComponent<VehicleLapProgress>();
                if (vlp)
                {
                    Transform spawnpoint = vlp.CheckpointSpawnPoint;
                    if (spawnpoint)
                    {
                        var cm = spawnpoint.GetComponent<Checkpoint>().Manager;
                        if (cm)
                        {
                            LocalCheckpointIndicator.ObjectToTrack = cm.Checkpoints[cm.LocalPlayerCheckpointIndex].transform;
                        }
                    }
                }
            }
        }
    }
}
