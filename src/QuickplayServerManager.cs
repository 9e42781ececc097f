/*
 * Runs the server side of one quickplay match as a four-state machine: players join into the
 * parent's slot array, send their track lists, a track is chosen and broadcast, clients report
 * that they have loaded, the race runs and results follow. The network handlers registered in
 * RegisterMessageHandlers move the state forward when the occupied slots reach a matching slot
 * state. Update polls only during the joining state, to decide when to send the chosen track. All
 * per-player data lives in m_parent.Slots, indexed by the slot index that clients echo back in
 * their messages.
 */
using static NetMsg.Quickplay;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;

public class QuickplayServerManager
{
	/// <summary>
	/// Server phases in the order GotoState moves through them. CanBeJoined is true only in the
	/// first, and nothing in this class moves the state on from InResult.
	/// </summary>
	public enum States
	{
		WaitForAllJoinedAndTrackSelected,
		ClientsLoading_WaitAllReadyToRace,
		InRace,
		InResult,
	}


	States m_state;
	/// <summary>
	/// Server time taken at construction. ElapsedDuration, JoinTimeoutTime and so the join window
	/// are all measured from it.
	/// </summary>
	float m_startTime;

    /// <summary>
    /// Set by the first finish report, so the forced end-race message goes out once for each
    /// manager instance.
    /// </summary>
    bool m_firstPlayerFinished = false;

    QuickplayManager m_parent;
	/// <summary>
	/// Null until SelectTrack or a dev selection fills it. Both ShouldSendTrackSelected and
	/// SendTrackSelected refuse a null or empty TrackID.
	/// </summary>
	NetMsg.Quickplay.SelectedTrackMsg m_selectedTrack;


	public QuickplayServerManager(QuickplayManager parent)
	{
		m_parent = parent;

		GotoState(States.WaitForAllJoinedAndTrackSelected);
        m_selectedTrack = null;

        m_startTime = m_parent.TimeSync.GetServerTimeFromLocalTime();
	}


	public States State
	{
		get { return m_state; }
	}


	public bool CanBeJoined
	{
		get
		{
			return 
				m_state == States.WaitForAllJoinedAndTrackSelected;
		}
	}


	public float ElapsedDuration
	{
		get
		{ 
			return m_parent.TimeSync.GetServerTimeFromLocalTime() - m_startTime;
		}
	}


	public float JoinTimeoutTime
	{
		get														// network server local time
		{ 
			return m_startTime + m_parent.WaitForPlayersDuration;
		}
	}


	/// <summary>
	/// Goes negative once the window has passed. For example, with WaitForPlayersDuration 30 and 12
	/// seconds elapsed it returns 18.
	/// </summary>
	public float RemainingTimeToJoin
	{
		get									// not network synchronized time!	
		{
			return m_parent.WaitForPlayersDuration - ElapsedDuration;
		}
	}


	/// <summary>
	/// Reports an analytics event named "ServerState_" plus the state name before switching. There
	/// is no check against the current state, so re-entering a state reports it again.
	/// </summary>
	void GotoState(States state)
	{
		var dict = new Dictionary<string, object> {
			{ "StateName", state.ToString() }
		};
		AnalyticsService.CustomEvent(null, "ServerState_" + state.ToString(), dict);
		m_state = state;
	}


	public bool AllSlotsInState(QuickplaySlot.States state)
	{
		return QuickplaySlot.AllSlotsInState(m_parent.Slots, state);
	}


	/// <summary>
	/// Scans from index 0, so new players always fill the lowest empty slot. Callers must compare
	/// the result against int.MaxValue, not against -1.
	/// </summary>
	public int FindFreeSlotIndex() // returns int.MaxValue if full
	{
		for (int i = 0; i < m_parent.Slots.Length; ++i)
		{
			if (m_parent.Slots[i] == null)
			{
				return i;
			}
		}
		return int.MaxValue;
	}


	/// <summary>
	/// Slot indices arrive from client messages, so handlers route them through here to drop bad or
	/// empty indices instead of throwing.
	/// </summary>
	QuickplaySlot GetSlotAt(int slotIndex) // returns null if out of range or empty
	{
		if (slotIndex < 0 || slotIndex >= m_parent.Slots.Length)
		{
			return null;
		}
		return m_parent.Slots[slotIndex];
	}


	/// <summary>
	/// Empty slots are skipped, and each message goes out on that slot's own client connection.
	/// </summary>
	void SendMsgToAllSlots(short msgType, MessageBase  msg)
	{
		foreach (var slot in m_parent.Slots)
		{
			if (slot != null)
			{
				slot.connectionToClient.Send(msgType, msg);
			}
		}
	}


	/// <summary>
	/// Proceeds at once when the lobby is full. Otherwise, with AutoTrackSelect, it waits for the
	/// join window to pass; then it proceeds with at least MinMatchPlayerCount players or restarts
	/// matchmaking. With ManualDevTrackSelect it proceeds as soon as a track is set. In every case
	/// it still waits until each occupied slot has sent a track list. Example: max 4, min 2, 3
	/// players after the timeout and 2 lists received gives false until the third list arrives.
	/// </summary>
	bool ShouldSendTrackSelected()
	{
		if (SelectedTrack == null ||
			SelectedTrack.TrackID == null ||
			SelectedTrack.TrackID == string.Empty ||
			State != QuickplayServerManager.States.WaitForAllJoinedAndTrackSelected)
		{
			return false;
		}

		int numPlayers = 0;
		int numPlayersWithTracksMsg = 0;
		foreach (var slot in m_parent.Slots)
		{
			if (slot != null)
			{
				numPlayers++;
				if (slot.Tracks != null)
				{
					numPlayersWithTracksMsg++;
				}
			}
		}
		bool isRaceFull = numPlayers == m_parent.MaxMatchPlayerCount;

		bool shouldProceed = isRaceFull;

		if (!shouldProceed)
		{
			if (m_parent.AutoTrackSelect)
			{
				if (ElapsedDuration > m_parent.WaitForPlayersDuration)
				{
					if (numPlayers >= m_parent.MinMatchPlayerCount)
					{
						shouldProceed = true;
                    }
					else
					{
						m_parent.RestartMatchmaking();
						return false;
					}
				}
			}
			else if (m_parent.ManualDevTrackSelect)
			{
				shouldProceed = true;	// select by hand in editor
			}
		}

		bool waitingForTrackLists = numPlayersWithTracksMsg < numPlayers;
		return shouldProceed && !waitingForTrackLists;
	}


	/// <summary>
	/// Moving to ClientsLoading_WaitAllReadyToRace first stops Update from polling, so the
	/// selection is broadcast only once.
	/// </summary>
	void SendTrackSelected()
	{
		if (SelectedTrack == null || 
			SelectedTrack.TrackID == null ||
			SelectedTrack.TrackID == string.Empty)
		{
			Debug.LogError("[QPServer] Selected Track Missing!");
			return;
		}

		GotoState(States.ClientsLoading_WaitAllReadyToRace);
		SendMsgToAllSlots((short)NetMsg.Quickplay.MsgType.CONTENT_SELECTED, SelectedTrack);
	}


	// ---- [REGION] REG MSG ----
	public void RegisterMessageHandlers()
	{
        // CONTENT_SELECTED is received here as a dev override, and the same message type is sent
        // back out to clients by SendTrackSelected.
        NetworkServer.RegisterHandler((short)NetMsg.Quickplay.MsgType.POWER_UP       , OnMsg_PowerUp       );

        NetworkServer.RegisterHandler((short)NetMsg.Quickplay.MsgType.PLAYERTRACKLIST , OnMsg_PlayerTrackList);
		NetworkServer.RegisterHandler((short)NetMsg.Quickplay.MsgType.CONTENT_SELECTED, OnMsg_DevTrackSelected);
		NetworkServer.RegisterHandler((short)NetMsg.Quickplay.MsgType.READY_TO_RACE   , OnMsg_ClientLoadedAndReadyToRace);
		NetworkServer.RegisterHandler((short)NetMsg.Quickplay.MsgType.FINISHED_RACE   , OnMsg_ClientFinishedRace);
    }

    /// <summary>
    /// Relays the power-up to every occupied slot, the sender included, with no state check.
    /// </summary>
    public void OnMsg_PowerUp(NetworkMessage msg)
    {
        var powerUpMsg = new NetMsg.Quickplay.PowerUpMsg();
        msg.ReadMessage(powerUpMsg);

        Debug.Log("Attack registrered on server");

        // send the attack to all players
        SendMsgToAllSlots((short)NetMsg.Quickplay.MsgType.POWER_UP, powerUpMsg);
    }


    /// <summary>
    /// Stores the list on the sender's slot, then resends every stored list to every slot, so a
    /// late joiner also receives earlier lists. With n lists stored, each call sends n messages to
    /// each slot. Under AutoTrackSelect the track is re-picked on every new list, and the pick
    /// current when Update proceeds is the one sent.
    /// </summary>
    public void OnMsg_PlayerTrackList(NetworkMessage msg)
	{
		var tracklistMsg = new NetMsg.Quickplay.PlayerTrackListMsg();
		msg.ReadMessage(tracklistMsg);
		Debug.Log("[QPServer] OnMsg_PlayerTrackList (Slot " + tracklistMsg.PlayerLobbySlotIndex + ")");

		var slot = GetSlotAt(tracklistMsg.PlayerLobbySlotIndex);
		if (slot == null)
		{
			Debug.LogWarning("[QPServer] OnMsg_PlayerTrackList for invalid slot " + tracklistMsg.PlayerLobbySlotIndex);
			return;
		}
		slot.Tracks = tracklistMsg;

        for (int i = 0; i < m_parent.Slots.Length; i++)
        {
            var toSend = m_parent.Slots[i];
            if (toSend != null && toSend.Tracks != null)
            {
                SendMsgToAllSlots((short)NetMsg.Quickplay.MsgType.PLAYERTRACKLIST, toSend.Tracks);
            }
        }

        if (m_parent.AutoTrackSelect)
        {
			SelectTrack();
        }
    }


	/// <summary>
	/// Used only when ManualDevTrackSelect is on. Since there is no state check, the choice can be
	/// replaced any number of times until Update sends it.
	/// </summary>
	public void OnMsg_DevTrackSelected(NetworkMessage msg)
	{
		var selectedTrackMsg = new NetMsg.Quickplay.SelectedTrackMsg();
		msg.ReadMessage(selectedTrackMsg);

        if (m_parent.ManualDevTrackSelect)
        {
		    Debug.Log("[QPServer] OnMsg_DevTrackSelected " + selectedTrackMsg.TrackID);
		    m_selectedTrack = selectedTrackMsg;
        }
        else
        {
            Debug.Log("[QPServer] OnMsg_DevTrackSelected " + selectedTrackMsg.TrackID + " (IGNORED)");
        }
        
    }


	/// <summary>
	/// The state is checked before the slot, so late or early ready messages are dropped. The race
	/// starts from whichever ready message makes AllSlotsInState report the ready state.
	/// </summary>
	public void OnMsg_ClientLoadedAndReadyToRace(NetworkMessage msg)
	{
		var readyMsg = new NetMsg.Quickplay.ClientToServerEventMsg();
		msg.ReadMessage(readyMsg);
		Debug.Log("[QPServer] OnMsg_ReadyToRace (Slot " + readyMsg.PlayerLobbySlotIndex + ")");

		if (m_state != States.ClientsLoading_WaitAllReadyToRace)
		{
			Debug.LogError("[QPServer] Unexpected OnMsg_ReadyToRace in state " + m_state.ToString() + "!");
			return;
		}

		var slot = GetSlotAt(readyMsg.PlayerLobbySlotIndex);
		if (slot == null)
		{
			Debug.LogWarning("[QPServer] OnMsg_ReadyToRace for invalid slot " + readyMsg.PlayerLobbySlotIndex);
			return;
		}
		slot.OnReadyToRace();

        if (AllSlotsInState(QuickplaySlot.States.PreRace_TrackLoaded_ReadyToRace)) 
        {
			StartRace();
		}
    }

    /// <summary>
    /// Must be called by the parent every frame for the track selection to ever be sent.
    /// </summary>
    public void Update()
    {
        if(m_state == States.WaitForAllJoinedAndTrackSelected)
        {
            if (ShouldSendTrackSelected())
            {
                SendTrackSelected();
            }
        }
    }


	/// <summary>
	/// The finish time is recorded and placements are recomputed before checking for the race end.
	/// When the first finisher is also the last, both EndRace and the forced end-race message
	/// happen on the same call.
	/// </summary>
	public void OnMsg_ClientFinishedRace(NetworkMessage msg)
	{
		var finishMsg = new NetMsg.Race.ClientToServerEventMsg();
		msg.ReadMessage(finishMsg);
		Debug.Log("[QPServer] OnMsg_FinishedRace (Slot " + finishMsg.PlayerLobbySlotIndex + ")");

		if (m_state != States.InRace)
		{
			Debug.LogWarning("[QPServer] Unexpected OnMsg_FinishedRace in state " + m_state.ToString() + "!");
			return;
        }
        
        var slot = GetSlotAt(finishMsg.PlayerLobbySlotIndex);
		if (slot == null)
		{
			Debug.LogWarning("[QPServer] OnMsg_FinishedRace for invalid slot " + finishMsg.PlayerLobbySlotIndex);
			return;
		}
		slot.OnFinishedRace(finishMsg.RaceElapsedTime);

		UpdateFinishedRacePlacements();

        if (AllSlotsInState(QuickplaySlot.States.FinishedRace))
		{
			EndRace();
		}

        if (!m_firstPlayerFinished)
        {
            // Carries the current server time, so clients can time the forced end from the moment
            // of the first finish.
            var endRaceMsg = new NetMsg.Quickplay.ForcedEndRaceTimeMsg
            {
                TimeOnServer = m_parent.TimeSync.GetServerTimeFromLocalTime()
            };


            Debug.Log("[QPServer] Forced end race timer started");
            SendMsgToAllSlots((short)Match.MsgTypes.EndRace, endRaceMsg);

            m_firstPlayerFinished = true;
        }
    }


	/// <summary>
	/// Ranks only slots in FinishedRace, numbered from 1 in SortRaceFinishPosition order. It runs
	/// again on each finish, so all finished slots are renumbered every time; three finishers get
	/// positions 1, 2 and 3.
	/// </summary>
	void UpdateFinishedRacePlacements()
	{
		var finishedPlayers = from p in m_parent.Slots where p != null && p.State == QuickplaySlot.States.FinishedRace select p;
		List<QuickplaySlot> sortList = new List<QuickplaySlot>(finishedPlayers);

		sortList.Sort((QuickplaySlot a, QuickplaySlot b) => 
		{ 
			return QuickplaySlot.SortRaceFinishPosition(a, b); 
		});

		int position = 1;
		foreach (var player in sortList)
		{
			player.NetworkRaceFinishPosition = position;
			position++;	
		}
	}


	/// <summary>
	/// When the lobby is full, the client gets JoinFail and no object is spawned. Otherwise the
	/// slot is stored only after the player object is added for the connection, and the client then
	/// gets the absolute join deadline in server time.
	/// </summary>
	public void SpawnLobbyPlayer(NetworkConnection connection, short playerControllerId)
	{
		int slotIndex = FindFreeSlotIndex();
		if (slotIndex == int.MaxValue)
		{
			Debug.LogWarning("[QPServer] no space for more players");
			var emptyMsg = new UnityEngine.Networking.NetworkSystem.EmptyMessage();
			connection.Send((short)Match.MsgTypes.JoinFail,  emptyMsg);
			return;
		}

		Debug.Log("[QPServer] SpawnLobbyPlayer (Slot " + slotIndex + ")");
		var go = GameObject.Instantiate(m_parent.PlayerLobbyPrefab.gameObject, Vector3.zero, Quaternion.identity);
		var slot = go.GetComponent<QuickplaySlot>();

		// NetworkIndex is a byte, so a slot index above 255 would be stored modulo 256.
		slot.NetworkIndex = (byte)slotIndex;
		slot.IsVehicle = false;

		NetworkServer.AddPlayerForConnection(connection, go, playerControllerId);
		slot.NetworkLobbyPlayer = go;

		m_parent.Slots[slotIndex] = slot;

		var joinTimeout = new NetMsg.Quickplay.TimeMsg();
		joinTimeout.TimeOnServer = JoinTimeoutTime;
		Debug.Log("[QPServer] Send JoinTimeout " + joinTimeout.TimeOnServer.ToString("0.00"));
		connection.Send((short)NetMsg.Quickplay.MsgType.JOIN_TIMEOUT, joinTimeout);
	}


	/// <summary>
	/// Instantiate places the object in the active scene. Moving it into scene 0 keeps it there
	/// even when the active scene is a different loaded one.
	/// </summary>
	public static GameObject SpawnInMainScene(GameObject prefab, Transform where)
	{
		var scene = SceneManager.GetSceneAt(0);
		var spawned = GameObject.Instantiate(prefab, where.position, where.rotation);
		if (spawned.scene != scene)
		{
			SceneManager.MoveGameObjectToScene(spawned, scene);
		}
		return spawned;
	}


	/// <summary>
	/// Each slot receives START_RACE before its vehicle is spawned. At server time 100,
	/// RaceNetworkStartTime is 100 + 3 + 1 = 104.
	/// </summary>
	void StartRace()
	{
		Debug.Log("[QPServer] StartRace");
		m_parent.matcher.DelistMatch();

		// ---- tell everyone to start racing
		var startMsg = new NetMsg.Race.StartMsg();
		startMsg.CountdownDuration = 3.0f;
		startMsg.RaceNetworkStartTime 
			= m_parent.TimeSync.GetServerTimeFromLocalTime() + startMsg.CountdownDuration + 1.0f;


		foreach (var slot in m_parent.Slots)
		{
			if (slot == null)
			{
				continue;
			}
			var connection = slot.connectionToClient;
			connection.Send((short)NetMsg.Quickplay.MsgType.START_RACE, startMsg);


            // ---- change to vehicle
            var startPos = m_parent.GetStartPosition();
            // A missing start position skips only this slot's vehicle; START_RACE has already been
            // sent to it.
            if (!startPos)
            {
                Debug.LogError("[QPServer] No StartPosition found! Maybe the track doesn't contain any NetworkSpawnPosition objects?");
                continue;
            }

            var vehicle = SpawnInMainScene(m_parent.PlayerVehiclePrefab, startPos);
            var vehicleSlot = vehicle.GetComponent<QuickplaySlot>();
            vehicleSlot.NetworkIndex = slot.Index;
            vehicleSlot.IsVehicle = true;

            NetworkServer.ReplacePlayerForConnection(connection, vehicle, 0);

            // The vehicle copies the lobby slot's index, player ID and skin colour, and both
            // objects point at the vehicle, so EndRaceAsync can later find and destroy it through
            // the lobby slot.
            vehicleSlot.NetworkLobbyPlayer = slot.LobbyPlayer;
            vehicleSlot.NetworkPlayerVehicle = vehicle;
            vehicleSlot.NetworkPlayerID = slot.PlayerID;
            vehicleSlot.NetworkPlayerVehicleSkinColor = slot.PlayerVehicleSkinColor;

            slot.NetworkPlayerVehicle = vehicle;
            // Cleared so that any later count of received track lists starts from zero.
            slot.Tracks = null;
        }


		GotoState(States.InRace);
	}


	/// <summary>
	/// Reached from finishes, disconnects and AllOtherClientsDisconnected. The InResult guard keeps
	/// the coroutine from being started twice.
	/// </summary>
	void EndRace()
	{
		if (State != States.InResult)
		{
			GotoState(States.InResult);
			m_parent.StartCoroutine(EndRaceAsync());
		}
	}


	/// <summary>
	/// Runs on the parent's coroutine after EndRaceDelay seconds. Slots removed during the delay
	/// are null by then and skipped; each remaining client gets its lobby player back before the
	/// END_RACE message.
	/// </summary>
	IEnumerator EndRaceAsync()
	{
		yield return new WaitForSeconds(m_parent.EndRaceDelay);
        Debug.Log("[QPServer] EndRace");

        var msg = new NetMsg.Quickplay.ServerToClientEventMsg();
        foreach (var slot in m_parent.Slots)
		{
			if (slot == null)
			{
				continue;
			}
			var connection = slot.connectionToClient;

            NetworkServer.Destroy(slot.PlayerVehicle);
            NetworkServer.ReplacePlayerForConnection(connection, slot.LobbyPlayer.gameObject, 0);
            
            connection.Send((short)NetMsg.Quickplay.MsgType.END_RACE, msg);
        }
    }


/// <summary>
/// Does no range or null check, so callers must pass the index of an occupied slot. OnRemove runs
/// before the slot is cleared.
/// </summary>
public void RemovePlayer(int playerLobbySlotIndex)
	{
		Debug.Log("[QPServer] RemovePlayer (slot " + playerLobbySlotIndex + ")");
		var slot = m_parent.Slots[playerLobbySlotIndex];
		slot.OnRemove();
		m_parent.Slots[playerLobbySlotIndex] = null;
	}


	/// <summary>
	/// Removes every slot owned by this connection, then decides what the rest of the match does.
	/// </summary>
	public void RemovePlayersOnConnection(NetworkConnection connection)
	{
		Debug.Log("[QPServer] RemovePlayersOnConnection (connectionId " + connection.connectionId + ")");
		for (int i = 0; i < m_parent.Slots.Length; ++i) 
		{
			var slot = m_parent.Slots[i];
			if (slot != null && slot.connectionToClient == connection)
			{
				RemovePlayer(i);
			}
		}

		// One player left ends or restarts the match through AllOtherClientsDisconnected, whatever
		// the other slot states are.
		if (m_parent.PlayerCount == 1)
		{
			AllOtherClientsDisconnected();
		}
		else if (m_state == States.InRace) // in the lobby or loading, the others go on
		{
			for (int i = 0; i < m_parent.Slots.Length; ++i)
			{
				var slot = m_parent.Slots[i];
				if (slot != null)
				{
					Debug.Log("slot.State: " + slot.State);
					if (slot.State == QuickplaySlot.States.PreRace_TrackLoaded_ReadyToRace)
					{
						return;
					}
				}
			}
			Debug.Log("[QPServer] Ragequit from player, end if all others are finished.");
			EndRace();
		}
        
    }


	/// <summary>
	/// Loading restarts matchmaking and racing ends the race. Joining and results do nothing.
	/// </summary>
	public void AllOtherClientsDisconnected()
	{
		Debug.Log("[QPServer] AllOtherClientsDisconnected");
		switch (m_state)
		{
			case States.ClientsLoading_WaitAllReadyToRace: 
			m_parent.RestartMatchmaking();
			break;

			case States.InRace: 
			EndRace();
			break;
		}
	}


	public NetMsg.Quickplay.SelectedTrackMsg SelectedTrack
	{
		get { return m_selectedTrack; }
	}

    /// <summary>
    /// Accumulator for one candidate track. pickPercentage is its share of the preference total
    /// across all candidates.
    /// </summary>
    [System.Serializable]
    public class TrackOption
    {
        public string TrackID;
        public float sumPreference = 0.0f;
        public float pickPercentage = 0.0f;
    };


    /// <summary>
    /// Preferences are merged only when a player lists the same track at the same position as an
    /// earlier entry; otherwise a new option is added. For example, with [T1,T2] at [1,3] and
    /// [T1,T3] at [2,2], the options are T1=3, T2=3, T3=2 out of 8. A roll of 0.8 passes the
    /// cumulative 0.375 and 0.75 and picks T3 at 1.0.
    /// </summary>
    void SelectTrack()
	{
        // Cleared first, so an aborted selection leaves nothing for ShouldSendTrackSelected to
        // send.
        m_selectedTrack = null;

        // we count up the preferences for each track collected the players
        // then we make a random choice respecting the sum preference value
        List<TrackOption> options = new List<TrackOption>();

        float sumOfPref = 0.0f;
        // iterate through the slots
        foreach (var slot in m_parent.Slots)
        {
            if (slot == null || slot.Tracks == null) continue;
            Debug.Log("[QPServer] SelectTrack  Player  Slot=" + slot.Index + "  ID=" + slot.Tracks.ID);

            var msg = slot.Tracks;
			// iterate through chosen tracks list of player
			for (int i = 0; i < msg.PlayerTrackIDs.Length; ++i)
			{
                // if we have more options than index i
                // and the ID of option i registered is the same id of the player track
                // sum the preferences of that track in that slot to the option i trackOption
                if (options.Count > i && options[i].TrackID == msg.PlayerTrackIDs[i])
                {
                    options[i].sumPreference += msg.PlayerTrackPreferences[i];
                }
                else // add a new option
                {
                    var trackOption = new TrackOption();
                    trackOption.TrackID = msg.PlayerTrackIDs[i];
                    trackOption.sumPreference += msg.PlayerTrackPreferences[i];
                    options.Add(trackOption);
                }
                // update totalSum
                sumOfPref += msg.PlayerTrackPreferences[i];
			}
		}

        Debug.Log("[QPServer] Candidates sum: " + options.Count);

        if (options.Count == 0)
        {
            Debug.Log("[QPServer] Track Selection Aborted!");
            m_selectedTrack = null;
            return;
        }

        // clamping selection and giving each a percentage of being chosen
        for (int i = 0; i < options.Count; ++i)
        {
            // If every preference is zero, 0/0 gives NaN, every comparison below is false and the
            // last option is chosen.
            options[i].pickPercentage = options[i].sumPreference / sumOfPref;            
        }

        // select track with a uniform distribution 0 to 1
        float randomPickPercentage = UnityEngine.Random.Range(0.0f, 1.0f);
        float currentPickPercentage = 0.0f;


        m_selectedTrack = new NetMsg.Quickplay.SelectedTrackMsg();

        for (int i = 0; i < options.Count; ++i)
        {
            Debug.Log("[QPServer] " + options[i].TrackID + " " + options[i].pickPercentage);
        }

        for (int i = 0; i < options.Count; ++i)
        {
            currentPickPercentage += options[i].pickPercentage;
            // if our random falls into this percentage, we choose this track
            if (randomPickPercentage < currentPickPercentage || i == options.Count - 1)
            {
                m_selectedTrack.TrackID = options[i].TrackID;
                break;
            }
        }

        Debug.Log("[QPServer] SelectTrack " + m_selectedTrack.TrackID);
    }
}
