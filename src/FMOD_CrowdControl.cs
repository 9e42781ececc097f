/*
 * Ranks remote cars by distance to the local car and turns down the second and third nearest
 * through an FMOD engine parameter. Three seconds after enabling, Update fetches the non-local
 * racing vehicles once. From then on, each frame it recomputes their distances, pushes
 * maxDistanceAttenuation into each car's FMOD_CarController, sorts the list nearest first and sets
 * crowdControlParam by rank. OnDrawGizmos colours the top three ranks after each sort, and
 * OnDisable clears the list so the next enable waits and fetches again.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Belberel.Audio;
using UnityEngine;
using Belberel;

public partial class FMOD_CrowdControl : MonoBehaviour
{
    [Serializable]
    public partial class RemoteCar
    {
        public float distanceToPlayerCar;
        public FMOD_CarController remoteCarController;
        public int indexNumber;
        public GameObject objPos;
        public UnityEngine.Color gizmoColor;

        public RemoteCar(GameObject newObjPos, float newDistanceToPlayerCar, FMOD_CarController newCarController, int newIndexNumber, UnityEngine.Color newGizmoColor)
        {
            objPos = newObjPos;
            distanceToPlayerCar = newDistanceToPlayerCar;
            remoteCarController = newCarController;
            indexNumber = newIndexNumber;
            gizmoColor = newGizmoColor;
        }
    }
    /// <summary>
    /// Copied each frame into each tracked car's maxDistanceAttenuationVolume, where the range 0 to
    /// -80 dB becomes a 0..1 attenuation ceiling.
    /// </summary>
    [Range(-80, -3)]
    public float maxDistanceAttenuation = -80;
    [SerializeField] 
    private List<RemoteCar> m_remoteCarDistances;

    /// <summary>
    /// Step for crowdControlParam: the nearest car gets 0, the second this value and the third
    /// twice it; with -6 that is 0, -6 and -12. Cars ranked fourth or further are never set.
    /// </summary>
    [Range(0, -80)] 
    public float volumeReductionDB;
    public LocalPlayerProxy PlayerProxy;

    int m_remoteCarNumber;
    float m_timer;
    bool m_updateGizmos;
    /// <summary>
    /// Seconds after enabling before vehicles are fetched and ranking starts.
    /// </summary>
    float m_carFetchTimeDelay = 3f;

    private ActiveVehiclesTracker allVehicles;
    private bool retrievedCars;


    float GetDistancesToPlayerCar(Vector3 playerCar, Vector3 remoteCar)
    {
        return Vector3.Distance(playerCar, remoteCar);
    }

    /// <summary>
    /// Orders by ascending distance, so after Sort index 0 is the nearest car.
    /// </summary>
    int CompareDistancesToPlayerCar(RemoteCar firstRemoteCar, RemoteCar secondRemoteCar)
    {
        if (firstRemoteCar.distanceToPlayerCar < secondRemoteCar.distanceToPlayerCar)
        {
            return -1;
        }
        else if (firstRemoteCar.distanceToPlayerCar == secondRemoteCar.distanceToPlayerCar)
        {
            return 0;
        }
        else if (firstRemoteCar.distanceToPlayerCar > secondRemoteCar.distanceToPlayerCar)
        {
            return 1;
        }
        return 2;
    }


    /// <summary>
    /// Draws only on the pass after an Update sort. Red, magenta and cyan mark ranks 0 to 2, and
    /// later entries reuse whichever Gizmos colour was set last.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (m_updateGizmos)
        {
            Color cLoudest = UnityEngine.Color.red;
            Color cLoud = UnityEngine.Color.magenta;
            Color cSoft = UnityEngine.Color.cyan;
            for (int i = 0; i < m_remoteCarDistances.Count; i++)
            {
                if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 0)
                {
                    m_remoteCarDistances[i].gizmoColor = cLoudest;
                    UnityEngine.Gizmos.color = cLoudest;
                }
                else if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 1)
                {
                    m_remoteCarDistances[i].gizmoColor = cLoud;
                    UnityEngine.Gizmos.color = cLoud;
                }
                else if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 2)
                {
                    m_remoteCarDistances[i].gizmoColor = cSoft;
                    UnityEngine.Gizmos.color = cSoft;
                }

                if (m_remoteCarDistances[i].objPos != null)
                {
                    UnityEngine.Gizmos.DrawWireSphere(m_remoteCarDistances[i].objPos.transform.position, 3);
                }

                m_updateGizmos = false;
            }
        }
    }

    private void OnEnable()
    {
        m_timer = 0;
    }

    void Update()
    {
        m_timer += Time.deltaTime;
        if (m_timer < m_carFetchTimeDelay)
        {
            return;
        }

        // Vehicles are fetched once per enable, so cars that join later are not tracked until the
        // component is disabled and enabled again.
        if (!retrievedCars)
        {
            RetrieveVehicles();
            retrievedCars = true;
        }

        for (int i = 0; i < m_remoteCarDistances.Count; i++)
        {
            // An entry whose object is gone keeps its last distance and is still sorted and
            // ranked.
            if (m_remoteCarDistances[i].objPos != null)
            {
                m_remoteCarDistances[i].distanceToPlayerCar = GetDistancesToPlayerCar(PlayerProxy.LocalVehicle.transform.position, m_remoteCarDistances[i].objPos.transform.position);
                m_remoteCarDistances[i].remoteCarController.maxDistanceAttenuationVolume = maxDistanceAttenuation;
            }
        }

        m_remoteCarDistances.Sort(CompareDistancesToPlayerCar);
        m_updateGizmos = true;

        for (int i = 0; i < m_remoteCarDistances.Count; i++)
        {
            // Each entry is a distinct object, so IndexOf returns its position after the sort,
            // which is its rank.
            m_remoteCarDistances[i].indexNumber = m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]);
            if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 0)
            {
                m_remoteCarDistances[i].remoteCarController.vehicleEngineEventInstance.setParameterValue("crowdControlParam", 0);
            }
            else if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 1)
            {
                m_remoteCarDistances[i].remoteCarController.vehicleEngineEventInstance.setParameterValue("crowdControlParam", volumeReductionDB);

            }
            else if (m_remoteCarDistances.IndexOf(m_remoteCarDistances[i]) == 2)
            {
                m_remoteCarDistances[i].remoteCarController.vehicleEngineEventInstance.setParameterValue("crowdControlParam", volumeReductionDB * 2);
            }
        }
    }

    /// <summary>
    /// Builds a fresh list of every racing vehicle that is not local or single-player, pairing it
    /// with the FMOD_CarController in its children; distances start at 0 until Update fills them.
    /// </summary>
    public void RetrieveVehicles()
    {
        m_remoteCarDistances = new List<RemoteCar>();
        
         allVehicles = ActiveVehiclesTracker.activeVehiclesTracker;

        for (int i = 0; i < allVehicles.AllRacingVehicles.Count; i++)
        {
            if (allVehicles.AllRacingVehicles[i].GetComponent<VehicleDrive>().IsLocalOrSinglePlayer == false)
            {
                RemoteCar remoteCarDistanceData = new RemoteCar(allVehicles.AllRacingVehicles[i], 0,
                    allVehicles.AllRacingVehicles[i].GetComponentInChildren<FMOD_CarController>(), 0, UnityEngine.Color.black);
                m_remoteCarDistances.Add(remoteCarDistanceData);
            }
        }
    }

    void OnDisable()
    {
        m_remoteCarDistances.Clear();
        retrievedCars = false;
        m_timer = 0;
    }
}
