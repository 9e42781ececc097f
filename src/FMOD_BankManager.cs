/*
 * Holds inspector data for sound banks: each BankLoader names a bank, an action for enable and one
 * for disable, and an unload delay limited to 0–5 seconds.
 */
using System;
using UnityEngine;

public class FMOD_BankManager : MonoBehaviour {

    public BankLoader[] listOfBanks;

    private FMOD_CarController carController;

    //INTERNAL REFERENCE, do not modify
    public bool HasBankLoaded = false;

    public enum BankAction{

        None,
        Load,
        Unload
    }

    [Serializable]
    public class BankLoader{

        public string bank;
        public BankAction actionOnEnable = BankAction.None;
        public BankAction actionOnDisable = BankAction.None;
        [Range(0, 5)] public float unloadDelaySeconds = 0.0f;
    }
}
