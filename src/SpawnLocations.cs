/*
 * Collects this object's direct children, in hierarchy order, as vehicle spawn points on Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnLocations : MonoBehaviour
{
    public List<Transform> VehicleSpawnLocations;

    void Awake()
    {
        foreach(Transform spawnLocation in transform)
        {
            VehicleSpawnLocations.Add(spawnLocation);
        }
    }
}
