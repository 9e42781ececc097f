/*
 * Asset grouping vehicle and track descriptions; ID defaults to a fresh GUID for each new
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PackDesc", menuName = "Assets/Create PackDesc")]
public class PackDesc : ScriptableObject
{
    public string ID = Guid.NewGuid().ToString();

    public List<VehicleDesc> Vehicles;
    public List<TrackDesc> Tracks;
}
