/*
 * Fills the results podium when enabled. For a networked race, it places each match slot's car at
 * the podium slot matching its finish position and awards the local player experience, currency, a
 * match count and rank according to place. Otherwise, it places the single-player finishers in
 * finish order and grants the rewards of the completed difficulty. Each filled slot gets a copy of
 * the vehicle prefab with the racer's skin and colour, and any slot left without a car has its
 * name cleared and its placement number hidden.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class RaceResults : MonoBehaviour {

    /// <summary>
    /// One entry per finishing place; its list is indexed by player count minus one and holds the
    /// rank points awarded.
    /// </summary>
    [Serializable]
    public class RankNumbers {
        public List<int> PlayerCount;
    }

    public LocalPlayerProxy PlayerProxy {
        get {
            if (!m_playerProxy) {
                m_playerProxy = FindObjectOfType<LocalPlayerProxy>();
            }

            return m_playerProxy;
        }
    }

    [Serializable]
    public partial class ResultSlot {

        public TextMeshPro PlayerNameText;

        public TextMeshPro TimeText;

        public Transform VehicleTransform;

        public GameObject PlayerVehicle;

        public GameObject PlacementNumberObject;
    }

    public ExpAndCurrencyGainUI ExpAndCurrencyGain;

    [SerializeField]
    public List<RankNumbers> PlacementIndex;
    public ResultSlot[] ResultSlots;
    public GameObject PlayerVehiclePrefab;

    private LocalPlayerProxy m_playerProxy;

    private bool m_hasDisplayedResults = false;

    void OnEnable() {
        Debug.Log("[RaceResults] OnEnable");
        // Whether the network manager is active and enabled decides between the multiplayer and
        // single-player paths.
        if (PlayerProxy.NetMan.isActiveAndEnabled) {
            MultiplayerResults();
        } else {
            SingleplayerResults();
        }
    }

    public void SingleplayerResults() {
        var singleplayerRaceManager = FindObjectOfType<SingleplayerRaceManager>();

        // Finish order maps straight onto result slots, so the first finisher fills slot 0.
        for (int slot = 0; slot < singleplayerRaceManager.FinishedVehicles.Count; slot++) {
            Debug.Log($"[RaceResults] (slot {slot})");

            var vehicle = Instantiate(PlayerVehiclePrefab, ResultSlots[slot].VehicleTransform);
            ResultSlots[slot].PlayerVehicle = vehicle;

            ResultSlots[slot].PlayerNameText.text = singleplayerRaceManager.FinishedVehicles[slot].Name;
            vehicle.GetComponent<VehicleSkinSwapper>().SetSkin(singleplayerRaceManager.FinishedVehicles[slot].VehicleDesc.ID);
            vehicle.GetComponent<VehicleSkinSwapper>().SetColor(singleplayerRaceManager.FinishedVehicles[slot].VehicleColor);

            // Stop from sending off vehicles at random velocities the frame it's instantiated.
            var rb = vehicle.GetComponent<Rigidbody>();
            // The body is kinematic while it is moved to the slot's origin, then dynamic again
            // with heavy drag so that it settles in place.
            rb.isKinematic = true;
            vehicle.transform.localPosition = Vector3.zero;
            vehicle.transform.localEulerAngles = Vector3.zero;
            rb.isKinematic = false;
            rb.drag = 10f;
            rb.angularDrag = 10f;
        }

        SingleplayerTrackInformation.TrackDifficultySettings difficulty = singleplayerRaceManager.CompletedDifficulty;

        // Rewards are granted only when a completed difficulty was recorded.
        if (difficulty != null) {
            PlayerProxy.LocalPlayerProfile.Currency += difficulty.CurrencyReward;
            PlayerProxy.LocalPlayerProfile.Exp += difficulty.ExpReward;
            ExpAndCurrencyGain.CurrencyGain = difficulty.CurrencyReward;
            ExpAndCurrencyGain.ExpGain = difficulty.ExpReward;
        }

        // Clearing the finished list means a later call finds no finishers to place.
        singleplayerRaceManager.FinishedVehicles.Clear();

        foreach (var resultSlot in ResultSlots) {
            if (!resultSlot.PlayerVehicle) {
                resultSlot.PlayerNameText.text = string.Empty;
                resultSlot.PlacementNumberObject.SetActive(false);
            }
        }
    }

    public void MultiplayerResults() {

        // Setup the slot vehicles and get player index
        int playerIndex = 0;
        foreach (QuickplaySlot slot in PlayerProxy.NetMan.Slots) {

            if (!slot) {
                continue;
            }

            // Finish positions start at 1, so position 2 fills ResultSlots[1].
            int i = slot.RaceFinishPosition - 1;

            Debug.Log($"[RaceResults] (slot {i})");

            SetupMultiplayerSlot(ResultSlots[i], slot);

            var scoreKeeper = PlayerProxy.LocalPlayerProfile;

            // Only the slot whose player ID matches the local profile earns rewards.
            if (scoreKeeper.uniqueID == slot.PlayerID) {

                playerIndex = slot.RaceFinishPosition;
                
                // Place 1 counts a win and gives 25 experience and 4 currency. Places 2 to 4 each
                // count a loss and give 5 less experience and 1 less currency per place, down to
                // 10 and 1.
                if (playerIndex == 1) {
                    PlayerProxy.LocalPlayerProfile.MatchesWon += 1;
                    PlayerProxy.LocalPlayerProfile.Exp += 25;
                    PlayerProxy.LocalPlayerProfile.Currency += 4;
                    ExpAndCurrencyGain.ExpGain = 25;
                    ExpAndCurrencyGain.CurrencyGain = 4;
                } else if (playerIndex == 2) {
                    PlayerProxy.LocalPlayerProfile.MatchesLost += 1;
                    PlayerProxy.LocalPlayerProfile.Exp += 20;
                    PlayerProxy.LocalPlayerProfile.Currency += 3;
                    ExpAndCurrencyGain.ExpGain = 20;
                    ExpAndCurrencyGain.CurrencyGain = 3;
                } else if (playerIndex == 3) {
                    PlayerProxy.LocalPlayerProfile.MatchesLost += 1;
                    PlayerProxy.LocalPlayerProfile.Exp += 15;
                    PlayerProxy.LocalPlayerProfile.Currency += 2;
                    ExpAndCurrencyGain.ExpGain = 15;
                    ExpAndCurrencyGain.CurrencyGain = 2;
                } else if (playerIndex == 4) {

                    PlayerProxy.LocalPlayerProfile.MatchesLost += 1;
                    PlayerProxy.LocalPlayerProfile.Exp += 10;
                    PlayerProxy.LocalPlayerProfile.Currency += 1;

                    ExpAndCurrencyGain.ExpGain = 10;
                    ExpAndCurrencyGain.CurrencyGain = 1;
                }
                // Example: third place in a four-player match reads
                // PlacementIndex[2].PlayerCount[3] and adds that value to the rank.
                var rank = PlacementIndex[(playerIndex - 1)].PlayerCount[(PlayerProxy.NetMan.PlayerCount - 1)];
                scoreKeeper.Rank += rank;
            }
        }
        // For slots without cars
        foreach (var resultSlot in ResultSlots) {
            if (!resultSlot.PlayerVehicle) {
                resultSlot.PlayerNameText.text = string.Empty;
                resultSlot.PlacementNumberObject.SetActive(false);
            }
        }
    }

    private void SetupMultiplayerSlot(ResultSlot resultSlot, QuickplaySlot playerSlot) {
        
        if (resultSlot.PlayerNameText) {
            resultSlot.PlayerNameText.text = playerSlot.PlayerName;
        }

        if (resultSlot.TimeText) {
            // The finish duration is shown with three decimals, so 62.5 becomes 62.500.
            resultSlot.TimeText.text = playerSlot.RaceFinishDuration.ToString("F3");
        }

        // Instantiate car
        var vehicle = Instantiate(PlayerVehiclePrefab, resultSlot.VehicleTransform);

        // The final pass checks this field to tell filled slots from empty ones.
        resultSlot.PlayerVehicle = vehicle;

        vehicle.GetComponent<VehicleSkinSwapper>().SetSkin(playerSlot.PlayerVehicleSkinID);
        vehicle.GetComponent<VehicleSkinSwapper>().SetColor(playerSlot.PlayerVehicleSkinColor);

        // Stop from sending off vehicles at random velocities the frame it's instantiated.
        var rb = vehicle.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        vehicle.transform.localPosition = Vector3.zero;
        vehicle.transform.localEulerAngles = Vector3.zero;
        rb.isKinematic = false;
        rb.drag = 10f;
        rb.angularDrag = 10f;
    }

}
