/*
 * Keeps the list of checkpoint children under this object, shows only the one at the local
 * player's current index, and hides all of them once the local player has finished. Setting the
 * index refreshes visibility, and OnEnable rebuilds the list and resets the index to zero. Each
 * frame it also checks the lap of every racing vehicle and switches the music to the final-lap
 * track once, when any vehicle reaches the lap count needed to finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class CheckpointManager : MonoBehaviour
{
	public List<Checkpoint> Checkpoints;

	public int LocalPlayerCheckpointIndex
	{
		get
		{
			return m_index;
		}
		set
		{
			if (value == m_index) {
				return;
			}

			m_index = value;

			UpdateVisibility();
		}
	}

	private bool m_finalLapActivated = false;
	private FMOD_MusicManager m_musicManager;
    private ActiveVehiclesTracker m_activeVehicles;
    private LocalPlayerProxy m_sceneProxy;
	private int m_index = 0;

	void OnEnable()
	{
        m_activeVehicles = GameObject.FindObjectOfType<ActiveVehiclesTracker>();
		m_sceneProxy = FindObjectOfType<LocalPlayerProxy>();
		m_musicManager = FindObjectOfType<FMOD_MusicManager>();
		FindCheckpoints();
		m_index = 0;
		UpdateVisibility();
	}

	public void FindCheckpoints()
	{
		// Index is the child position, not the list position, so a child without a Checkpoint
		// leaves a gap: children A, empty, B get Index 0 and 2 but list positions 0 and 1.
		Checkpoints.Clear();
		for( int i = 0; i < transform.childCount; ++i )
		{
			var checkpoint = transform.GetChild( i ).GetComponent<Checkpoint>();

			if( checkpoint )
			{
				checkpoint.Index = i;
				Checkpoints.Add( checkpoint );
			}
		}
	}

	void UpdateVisibility()
	{
		if( m_sceneProxy && m_sceneProxy.LocalVehicle )
		{
			var slot = QuickplaySlot.GetMatchSlot( m_sceneProxy.LocalVehicle );

			// A match slot means a networked race; without one, the single-player race manager
			// decides whether the player has finished.
			if( slot )
			{
				if( slot.FinishedRace )
				{
					SetCheckpointsVisibility( false );
					return;
				}
			}
			else
			{
				var singlePlayerRaceManager = FindObjectOfType<SingleplayerRaceManager>();

				if( singlePlayerRaceManager.PlayerHasFinished ) {
					SetCheckpointsVisibility( false );
					return;
				}
			}
		}

		for( int i = 0; i < Checkpoints.Count; ++i )
		{
			bool isCurrentCheckpoint = (i == m_index);
			Checkpoints[i].SetVisible( isCurrentCheckpoint );
		}
	}

	void SetCheckpointsVisibility(bool state)
	{
		for( int i = 0; i < Checkpoints.Count; ++i )
		{
			Checkpoints[i].SetVisible( false );
		}
	}

	public bool IsFinish(Checkpoint cp)
	{
		// With five checkpoints, Index 0 gives 0 % 5 == 0 and counts as the finish, while Index 3
		// does not.
		return cp.Index % Checkpoints.Count == 0;
	}

	private void Update()
	{
		if( !m_sceneProxy )
		{
			return;
		}

		var lap = m_sceneProxy.ActiveLapAndPosition;

		if( !lap || m_finalLapActivated ) {
			return;
		}

        if (!m_activeVehicles)
        {
            m_activeVehicles = ActiveVehiclesTracker.activeVehiclesTracker;
		}

        foreach (var item in m_activeVehicles.AllRacingVehicles )
        {
			if (!item) {
				continue;
			}

			var progress = item.GetComponent<VehicleLapProgress>();

			int itemCurrentLapIndex = progress.CurrentLapIndex;

			if ( itemCurrentLapIndex == lap.LapsNeededToFinish && !m_finalLapActivated ) {
				m_musicManager.SetFinalLapMusic();

				m_finalLapActivated = true;
			}
		}
	}
}
