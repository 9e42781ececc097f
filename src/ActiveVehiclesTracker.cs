using System.Collections.Generic;
using UnityEngine;

// Keeps the vehicles taking part in the race: every scene-root object with a VehicleLapProgress
// (players, bots, remote cars), refreshed each frame. Result-screen display cars are children, so left out.
public class ActiveVehiclesTracker : MonoBehaviour
{
    public static ActiveVehiclesTracker activeVehiclesTracker;

    public List<GameObject> AllRacingVehicles = new List<GameObject>();
    public bool HasFoundVehicles;

    void Awake()
    {
        activeVehiclesTracker = this;
        RefreshVehicles();
    }

    void OnDestroy()
    {
        if (activeVehiclesTracker == this)
        {
            activeVehiclesTracker = null;
        }
    }

    void Update()
    {
        RefreshVehicles();
    }

    void RefreshVehicles()
    {
        AllRacingVehicles.Clear();
        foreach (VehicleLapProgress progress in FindObjectsOfType<VehicleLapProgress>())
        {
            if (progress.transform.parent == null)
            {
                AllRacingVehicles.Add(progress.gameObject);
            }
        }
        HasFoundVehicles = AllRacingVehicles.Count > 0;
    }

    public int GetVehicleCount()
    {
        return AllRacingVehicles.Count;
    }
}
