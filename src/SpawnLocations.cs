using System.Collections.Generic;
using UnityEngine;

public class SpawnLocations : MonoBehaviour
{
    public List<Transform> VehicleSpawnLocations;

    void Awake()
    {
        foreach(Transform transform in this.transform)
        {
            VehicleSpawnLocations.Add(transform);
        }
    }
}
