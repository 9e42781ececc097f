/*
 * Asset holding power-up configuration. PowerFinder lists, per vehicle count and race place, which
 * power directions are allowed. Powers lists each power's kind, sprite, prefab and direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PowerUpSystem", menuName = "Assets/Create power up system")]
public class PowerUpSystem : ScriptableObject
{
    public enum PowerRegister
    {
        Slower,
        Shield,
        SpeedBoost,
        EMPBomb
    }

    public enum PowerDirection
    {
        Forward,
        Back,
        Neutral
    }

    [Header("New powers needs to be registrered in PowerUpSystem so AIPowerControl can find them")]
    public PowerUpComposition PowersComp;

    [Serializable]
    public class PowerUpComposition
    {
        public List<PowerVehicleAmountSettings> PowerFinder;
        public List<PowerUpSettings> Powers;
    }

    [Serializable]
    public class PowerVehicleAmountSettings
    {
        public int VehicleAmount;
        public List<PowerDirectionSettings> PowerDirectionOnPlacement;

    }

    [Serializable]
    public class PowerDirectionSettings
    {
        public int RacePlace;
        public List<PowerDirection> AvailablePowerDirections;
    }

    [Serializable]
    public class PowerUpSettings
    {
        /// <summary>
        /// Each newly created entry gets a fresh GUID string. A saved asset's stored value is
        /// deserialized over it.
        /// </summary>
        public string ID = Guid.NewGuid().ToString();
        public PowerRegister Power;
        public Sprite Sprite;
        public GameObject Prefab;
        public PowerDirection DirectionOfPower;
    }
}
