/*
 * Keeps a power meter from 0 to 1 for a vehicle, filled by PowerGiver trigger pickups and by
 * drifting. When the meter is full, it rolls a random power from a table keyed by racer count and
 * race place. UsePower either sends the power over the network in quickplay or spawns its prefab
 * locally, and both paths clear the meter. For the local player each pickup starts an FMOD stinger
 * whose meter-fill parameter is refreshed every frame.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using FMOD.Studio;
using AD.TouchScreen.Events;


public class VehiclePower : MonoBehaviour
{
    LocalPlayerProxy m_playerProxy;
    VehicleLapProgress m_progress;
    /// <summary>
    /// Found lazily in FixedUpdate, since it lives on a child object.
    /// </summary>
    VehicleEffects m_vehicleEffects;
    VehicleDrive m_vehicleDrive;


    /// <summary>
    /// Kept in 0..1 by the PowerCrystalGathered setter.
    /// </summary>
    float m_powerCrystalGathered = 0f;
    float m_powerGainedOnPickup = 0.2f;
    /// <summary>
    /// Relative drift fraction that must be exceeded before drifting adds to the meter.
    /// </summary>
    float m_driftFracThreshold = 0.2f;

    /// <summary>
    /// Ensures the power button listener is added at most once per vehicle.
    /// </summary>
    bool m_powerButtonListenerSet = false;

    //Wrooms power up pickup fmod event
    FMOD.Studio.EventInstance wroomsPickupEventInstance;
    //Powerup meter rigidbody used in wrooms loop
    Rigidbody rb;

    /// <summary>
    /// Copy of the meter refreshed each Update, readable from outside and in the inspector.
    /// </summary>
    public float CrystalGathered;
    public float PowerCrystalGathered
    {
        get
        {
            return m_powerCrystalGathered;
        }
        set
        {
            // Clamping lets pickups overshoot safely and yields exactly 1f when full. For example,
            // 0.9 + 0.3 gives 1.0, which is what the exact comparison in Update relies on.
            m_powerCrystalGathered = Mathf.Clamp(value, 0f, 1f);
        }
    }

    bool m_powerIsReady;
    public bool PowerIsReady
    {
        get
        {
            return m_powerIsReady;
        }
        set
        {
            // Assigning true rolls a new power before the flag is stored, even if it was already
            // true; assigning false only clears the flag.
            if(value == true)
                SetNewPower();

            m_powerIsReady = value;
        }
    }

    public PowerUpSystem PowerSystem;
    public PowerUpSystem.PowerUpSettings EquipedPower;

    void Start()
    {
        m_vehicleDrive = GetComponent<VehicleDrive>();
        m_progress = GetComponent<VehicleLapProgress>();
        // The proxy is searched scene-wide and can be null; SetNewPower checks it before adding
        // the listener.
        m_playerProxy = FindObjectOfType<LocalPlayerProxy>();

        rb = GetComponent<Rigidbody>();
    }

    void CreateWroomsFmodEvent()
    {
        if (!m_vehicleDrive.IsLocalOrSinglePlayer)
            return;

        Debug.Log("Found wrooms event!");
        wroomsPickupEventInstance.release(); // the previous pickup's, freed once it has played
        wroomsPickupEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/Wrooms_Pickup");
        RuntimeManager.AttachInstanceToGameObject(wroomsPickupEventInstance, gameObject.transform, rb);

        //Set the powerup meter fill on instantiation
        wroomsPickupEventInstance.setParameterValue("powerupMeterFill", m_powerCrystalGathered);

        wroomsPickupEventInstance.start();
    }

    void Update()
    {
        CrystalGathered = PowerCrystalGathered;

        // Only reached once per fill, because the check requires the flag to be false.
        if (PowerCrystalGathered == 1f && !PowerIsReady)
        {
            PowerIsReady = true;
        }

        // Refreshing the parameter every frame lets the stinger that is playing follow the meter
        // as it changes.
        if (m_vehicleDrive.IsLocalOrSinglePlayer) {
            //Update wrooms fmod event with powerup meter fill amount
            wroomsPickupEventInstance.setParameterValue("powerupMeterFill", m_powerCrystalGathered);
        }
            
    }

    void FixedUpdate()
    {
        // The first physics step only looks for the effects component and returns, so drift gain
        // starts on the next step.
        if (!m_vehicleEffects)
        {
            m_vehicleEffects = GetComponentInChildren<VehicleEffects>();
            return;
        }

        float relativeDriftFrac = m_vehicleEffects.RelativeDriftFrac;

        if (relativeDriftFrac > m_driftFracThreshold)
        {
            // A drift fraction of 0.7 adds 0.001 per physics step, so at 50 steps per second a
            // full meter takes 20 seconds of steady drifting.
            PowerCrystalGathered += relativeDriftFrac / 700;
        }
    }

    void SetNewPower()
    {
        // Without the tracker no power is chosen, but the caller's setter still marks the power as
        // ready.
        if (ActiveVehiclesTracker.activeVehiclesTracker == null ||
            ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles == null)
        {
            return;
        }

        // The flag is set even for non-local vehicles, so they never retry adding the listener.
        if (m_powerButtonListenerSet == false)
        {
            if (m_vehicleDrive.IsLocalOrSinglePlayer)
            {

                EventTrigger.Entry pointerDown = new EventTrigger.Entry();
                pointerDown.eventID = EventTriggerType.PointerDown;
                pointerDown.callback.AddListener((eventData) => UsePower());

                // Each link of the UI chain is checked, because the button may not exist yet.
                if (m_playerProxy != null &&
                    m_playerProxy.ActivePowerUI != null &&
                    m_playerProxy.ActivePowerUI.PowerButton != null &&
                    m_playerProxy.ActivePowerUI.PowerButton.triggers != null)
                {
                    m_playerProxy.ActivePowerUI.PowerButton.triggers.Add(pointerDown);
                }
            }

            m_powerButtonListenerSet = true;
        }


        // With no powers configured, nothing is picked and EquipedPower keeps its value.
        if (PowerSystem.PowersComp.Powers.Count > 0)
        {
            int playerAmount = ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles.Count;

            List<PowerUpSystem.PowerDirection> tempPowerList = new List<PowerUpSystem.PowerDirection>();
            bool powerListFound = false;

            // Takes the first table entry whose vehicle count matches, then the place entry equal
            // to this vehicle's race position. For example, with 4 racers in 2nd place it uses the
            // VehicleAmount 4 entry's RacePlace 2 list.
            foreach (PowerUpSystem.PowerVehicleAmountSettings amountSettings in PowerSystem.PowersComp.PowerFinder)
            {
                if (powerListFound)
                    break;

                if (amountSettings.VehicleAmount == playerAmount)
                {
                    foreach (PowerUpSystem.PowerDirectionSettings directionSettings in amountSettings.PowerDirectionOnPlacement)
                    {
                        if (directionSettings.RacePlace == m_progress.CurrentRacePosition)
                        {
                            // Refers to the table's own list; it is only read here.
                            tempPowerList = directionSettings.AvailablePowerDirections;
                            powerListFound = true;
                            break;
                        }
                    }
                }
            }

            if (tempPowerList.Count == 0)
            {
                return; // no table entry for this vehicle count and place
            }

            // The integer Random.Range excludes its upper bound, so the index is from 0 to Count -
            // 1.
            int directionSelector = UnityEngine.Random.Range(0, tempPowerList.Count);
            Debug.Log($"directionSelector: {directionSelector}");
            Debug.Log($"powerListCount: {tempPowerList.Count}");

            PowerUpSystem.PowerDirection powerFinder = tempPowerList[directionSelector];
            List<PowerUpSystem.PowerUpSettings> powerList = new List<PowerUpSystem.PowerUpSettings>();

            // Collects every power whose direction matches the rolled direction, then picks one of
            // them uniformly.
            foreach (PowerUpSystem.PowerUpSettings power in PowerSystem.PowersComp.Powers)
            {
                if (power.DirectionOfPower == powerFinder)
                {
                    powerList.Add(power);
                }
            }

            EquipedPower = powerList[UnityEngine.Random.Range(0, powerList.Count)];

            // Only the local player's vehicle shows the equipped power on the button.
            if(m_playerProxy.LocalVehicle == gameObject)
                m_playerProxy.ActivePowerUI.PowerButton.GetComponent<Image>().sprite = EquipedPower.Sprite;
        }
    }



    /// <summary>
    /// Ignored after the race ends or when nothing is equipped. Clearing EquipedPower at the end
    /// makes further presses do nothing until the next full meter.
    /// </summary>
    public void UsePower()
    {
        if (m_progress.FinishedRace)
            return;

        if (EquipedPower == null)
            return;

        // The component converts to true when a QuickplaySlot is attached, which selects the
        // networked path.
        bool isQuickplay = GetComponent<QuickplaySlot>();

        if (isQuickplay)
        {
            // The meter reset happens in InitatePowerOverNetwork, when the event comes back.
            m_playerProxy.NetMan.SendPowerUpEvent(EquipedPower.ID, GetComponent<QuickplaySlot>().Index);
        }

        else
        {
            InitatePowerSingleplayer();
        }

        EquipedPower = null;
    }

    public void InitatePowerSingleplayer()
    {
        Instantiate(EquipedPower.Prefab, transform);
        // Setting false does not roll a new power; the meter must fill again.
        PowerIsReady = false;
        PowerCrystalGathered = 0f;
    }

    /// <summary>
    /// Spawns the power whose ID matches the network event and resets the meter. An unknown ID does
    /// nothing.
    /// </summary>
    public void InitatePowerOverNetwork(string powerID)
    {
        foreach (var item in PowerSystem.PowersComp.Powers)
        {
            if (item.ID == powerID)
            {
                Instantiate(item.Prefab, transform);
                PowerIsReady = false;
                PowerCrystalGathered = 0f;
                break;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Pickups are ignored while the meter is full. The amount added is whatever the PowerGiver
        // hands out.
        if (other.GetComponent<PowerGiver>() && PowerCrystalGathered != 1f)
        {
            PowerCrystalGathered += other.GetComponent<PowerGiver>().ReceivePower();

            //if the object is the local vehicle, create a wrooms event
            if (m_playerProxy.LocalVehicle == gameObject)
                CreateWroomsFmodEvent();
        }
    }
}
