/*
 * Ranks every racer each frame and shows the local player's place and lap on the HUD. While a
 * single-player race is running, it collects lap progress from that manager's racing vehicles;
 * otherwise it reads the networked match slots. It sorts the progresses and writes positions 1..n
 * back onto each one, and on the server also onto the match slots. While enabled it registers
 * itself on the scene's local player proxy so that other code can reach it and write the lap text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using FMODUnity;
using TMPro;

public class LapAndPosition : MonoBehaviour
{
	// Inspector
	public LocalPlayerProxy SceneProxy;

	public TextMeshProUGUI PositionText;

	public TextMeshProUGUI LapText;

	public SingleplayerTrackInformation TrackInfo {
		get {
			if( !m_trackInfo ) {
				m_trackInfo = GetComponentInParent<SingleplayerTrackInformation>();
			}

			return m_trackInfo;
		}
	}

	/// <summary>
	/// A parent track-information component supplies the lap count when one is present; otherwise
	/// the track description on the TrackManager field does.
	/// </summary>
	public int LapsNeededToFinish {
		get {
			if (TrackInfo) {
                return TrackInfo.CurrentSelectedDesc.Laps;
            } else {
                return TrackManager.TrackDesc.Laps;
            }
		}
	}

    // Internal
    private SingleplayerTrackInformation m_trackInfo;

    private SingleplayerRaceManager m_singleplayerRaceManager;

    public TrackManager TrackManager;

    private bool m_setup = false;

	void OnEnable()
	{
        if( !SceneProxy )
		{
			SceneProxy = FindObjectOfType<LocalPlayerProxy>();
		}

		// Registering here lets the checkpoint manager and the local lap display find this
		// instance; OnDisable clears the registration again.
		SceneProxy.ActiveLapAndPosition = GetComponent<LapAndPosition>();

        if (GetComponentInParent<SingleplayerRaceManager>()) {
            m_singleplayerRaceManager = GetComponentInParent<SingleplayerRaceManager>();
        }

		WriteLapText(1);
	}

	List<VehicleLapProgress> GetProgressForSlotsOrBots()
	{
		var retVal = new List<VehicleLapProgress>();

        // The single-player path is used only while not every car has finished and the tracker has
        // found vehicles; after that, or with no single-player manager, the networked slots are
        // read instead.
        if (m_singleplayerRaceManager && !m_singleplayerRaceManager.AllCarsHasFinished && ActiveVehiclesTracker.activeVehiclesTracker.HasFoundVehicles) {
            List<GameObject> activeVehicles = m_singleplayerRaceManager.ActiveVehicles.AllRacingVehicles;

            foreach (GameObject vehicle in activeVehicles) {
                retVal.Add(vehicle.GetComponent<VehicleLapProgress>());
            }

            return retVal;
        }

        foreach( var slot in SceneProxy.NetMan.Slots )
		{
            if (slot == null) {
                continue;
            }

            var matchSlot = QuickplaySlot.GetMatchSlot(slot);

			if (!matchSlot) {
				continue;
			}

			var playerVehicle = matchSlot.PlayerVehicle;

			if (playerVehicle == null)
			{
				continue;
			}

			var carLap = playerVehicle.GetComponent<VehicleLapProgress>();

			if( carLap )
			{
				retVal.Add( carLap );
			}
			else
			{
				UnityEngine.Debug.LogError( "Missing CarLapProgress component for slot " + slot.Index + "." );
			}
		}

		return retVal;
	}

	void SortProgresses(List<VehicleLapProgress> progresses)
	{
		// When both racers have slots and either has finished, the two are ordered by finish
		// position. Otherwise the higher lap index comes first, then the higher FinalLapProgress,
		// then the position allocated on the previous frame, which keeps ties stable between
		// frames. Example: two cars on lap 3 with progress 0.4 and 0.7 put the 0.7 car first.
		progresses.Sort( (a,b) =>
		{
			if (a.Slot && b.Slot) {
				if (a.Slot.FinishedRace || b.Slot.FinishedRace) {
					return QuickplaySlot.SortRaceFinishPosition( a.Slot, b.Slot );
				}
			}

			if (a.CurrentLapIndex > b.CurrentLapIndex)
			{
				return -1;
			}
			else if (a.CurrentLapIndex < b.CurrentLapIndex)
			{
				return 1;
			}

			if (a.FinalLapProgress > b.FinalLapProgress) {
				return -1;
			} else if (a.FinalLapProgress < b.FinalLapProgress) {
				return 1;
			}

			if (a.CurrentRacePosition < b.CurrentRacePosition) {
				return -1;
			} else if (a.CurrentRacePosition > b.CurrentRacePosition) {
				return 1;
			}

            return 0;
		} );
	}

	void AllocateRacePositions(List<VehicleLapProgress> progresses)
	{
		int position = 1;

		foreach( var progress in progresses )
		{
			progress.CurrentRacePosition = position;

			// Only the server copies the position into the match slot's network field.
			if (NetworkServer.active) {
                var matchSlot = QuickplaySlot.GetMatchSlot(progress);
				matchSlot.NetworkRaceFinishPosition = progress.CurrentRacePosition;
			}
			
			position++;
		}
	}

	void UpdateLocalPlayerRacePositionUI() {
		var lapTarget = SceneProxy.LocalVehicle;

		if (lapTarget) {
			var localCarLap = lapTarget.GetComponent<VehicleLapProgress>();

			// Once the local car has finished, its last shown place and lap stay as they are.
			if( localCarLap.FinishedRace ) {
				return;
			}

			int position = localCarLap.CurrentRacePosition;

			PositionText.text = position.ToString();

			// A suffix is added only for places 1 to 4; any other place shows the bare number.
			switch (position) {
				case 1:
					PositionText.text += "st";
					break;
				case 2:
					PositionText.text += "nd";
					break;
				case 3:
					PositionText.text += "rd";
					break;
				case 4:
					PositionText.text += "th";
					break;
			}

            if (lapTarget.GetComponent<VehicleDrive>().IsLocalOrSinglePlayer) {
                SceneProxy.ActiveLapAndPosition.WriteLapText(localCarLap.CurrentLapIndex);
            }
		}
	}

	void CalculatePositioning()
	{
        // Ranking stops entirely once the local vehicle has finished, so every position stays as
        // it was at that moment.
        if (SceneProxy.LocalVehicle && SceneProxy.LocalVehicle.GetComponent<VehicleLapProgress>().FinishedRace) {
            return;
        }

		var laps = GetProgressForSlotsOrBots();

		SortProgresses(laps);
		AllocateRacePositions(laps);

		UpdateLocalPlayerRacePositionUI();
	}

	void Update()
	{
        CalculatePositioning();
    }

	public void WriteLapText(int currentLap)
	{
        LapText.text = $"Lap {currentLap}/{LapsNeededToFinish}";
    }

	void OnDisable()
	{
		SceneProxy.ActiveLapAndPosition = null;
	}
}
