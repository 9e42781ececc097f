/*
 * Runs the client side of a quickplay match as a state machine, from waiting for the lobby slot
 * through track loading, racing and results. Network handlers bound in RegisterMessageHandlers and
 * calls from the owning manager move the state forward. Once the local slot spawns, the client
 * uploads the player's info and filtered track list. The server answers with a selected track,
 * which is loaded, and readiness is sent once the AR content frame exists; start and end race
 * messages then drive the race. The network client, slots, track manager, race timer and lobby UI
 * are all reached through the parent manager.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class QuickplayClientManager
{
    /// <summary>
    /// Client progress through a match, in the order the normal flow reaches them; m_state only
    /// changes through GotoState.
    /// </summary>
    public enum States
    {
        WaitForLobbyPlayer,
        WaitForTrackSelection,
        LoadingTrack,
        WaitForStartRace,
        InRace,
        InRace_WaitForEndRace,
        RaceResults,
    };

    /// <summary>
    /// Message type ids that must match the server's; kMsgQuickplay_TrackList is used both to send
    /// the local list and to receive other players' lists.
    /// </summary>
    const short kMsgQuickplay_TimeoutToJoin = 60;
    const short kMsgQuickplay_TrackList = 61;
    const short kMsgQuickplay_SelectedTrack = 62;
    const short kMsgQuickplay_CancelSelectedTrack = 63;
    const short kMsgQuickplay_ReadyToRace = 65;
    const short kMsgRace_StartRace = 66;
    const short kMsgRace_FinishRace = 67;
    const short kMsgRace_EndRace = 68;
    const short kMsgQuickplay_VehiclePower = 69;
    const short kMsgRace_ForcedEndRaceTime = 70;

    private States m_state;
    private QuickplayManager m_parent;

    public QuickplaySlot LocalSlot;

    /// <summary>
    /// Local time at construction, which Update uses to detect that no local slot has spawned in
    /// time.
    /// </summary>
    private float m_connectLocalTime;
    /// <summary>
    /// Server-time deadline for joining, taken from the join-timeout message; it stays 0 until one
    /// arrives.
    /// </summary>
    private float m_joinTimeoutServerTime;

    public QuickplayClientManager(QuickplayManager parent)
    {
        m_parent = parent;
        GotoState(States.WaitForLobbyPlayer);
        m_joinTimeoutServerTime = 0.0f;
        m_connectLocalTime = Time.time;
    }

    public States State { get { return m_state; } }

    public bool IsLoadingTrack { get { return m_state == States.LoadingTrack; } }

    NetworkClient Client { get { return m_parent.NetMan.client; } }

    /// <summary>
    /// Seconds left before the join deadline, in server time; for example, a deadline of 120 with
    /// server time 95 gives 25. Before any timeout message the deadline is 0, so the value is
    /// negative.
    /// </summary>
    public float RemainingTimeToJoin { get { return m_joinTimeoutServerTime - m_parent.TimeSync.GetServerTimeFromLocalTime(); } }

    /// <summary>
    /// Reports each transition as a custom analytics event named after the new state, then records
    /// the new state.
    /// </summary>
    void GotoState(States state)
    {
        var data = new Dictionary<string, object>();
        data.Add("StateName", state.ToString());
        AnalyticsService.CustomEvent(null, "ClientState_" + state.ToString(), data);

        m_state = state;
    }

    /// <summary>
    /// Asks UNET to add player controller 0, choosing the overload according to whether the
    /// connection is ready.
    /// </summary>
    public void AddPlayer()
    {
        if (Client.connection.isReady)
        {
            Debug.Log("[QPClient] AddPlayer (Ready)");
            ClientScene.AddPlayer(0);
        }
        else
        {
            // AddPlayer may be called in OnServerDisconnect, by which point
            // the client connection is set to not ready, in which case you
            // need the explicit overload to avoid an error.
            Debug.Log("[QPClient] AddPlayer (Not Ready)");
            ClientScene.AddPlayer(m_parent.NetMan.client.connection, 0);
        }
    }

    /// <summary>
    /// Handles the spawned slot for this client: copies the local profile into the slot's network
    /// fields and sends them to the server. It then sends the track list, which reads LocalSlot for
    /// its slot index, so the assignment must come first.
    /// </summary>
    public void OnLocalSlotSpawned(QuickplaySlot slot)
    {
        Debug.Log($"[QPClient] OnSpawnLocalSlot (Slot {slot.Index})");

        LocalSlot = slot;

        LocalSlot.NetworkPlayerID = m_parent.LocalPlayerProxy.LocalPlayerProfile.uniqueID;
        LocalSlot.NetworkPlayerLevel = m_parent.LocalPlayerProxy.LocalPlayerProfile.Level;
        LocalSlot.NetworkPlayerName = m_parent.LocalPlayerProxy.LocalPlayerProfile.playerName;
        LocalSlot.NetworkPlayerVehicleSkinID = m_parent.LocalPlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID;
        LocalSlot.NetworkPlayerVehicleSkinColor = m_parent.LocalPlayerProxy.LocalPlayerProfile.CurrentSelectedSkinColor;
        Texture texturePattern = m_parent.LocalPlayerProxy.LocalPlayerProfile.KryptoKittyTexturePattern;
        // The pattern is carried as a name rather than a texture, so the name is looked up from
        // the profile's texture before it is assigned.
        string textureName = m_parent.LocalPlayerProxy.KittyManager.KittyColors.GetNameFromTexture(texturePattern);
        LocalSlot.NetworkPlayerKittyVehicleTexturePatternName = textureName;
        LocalSlot.NetworkPlayerKittyVehiclePrimaryColor = m_parent.LocalPlayerProxy.LocalPlayerProfile.KryptoKittyPrimaryColor;
        LocalSlot.NetworkPlayerKittyVehicleSecondaryColor = m_parent.LocalPlayerProxy.LocalPlayerProfile.KryptoKittySecondaryColor;
        LocalSlot.NetworkPlayerKittyVehicleEyeColor = m_parent.LocalPlayerProxy.LocalPlayerProfile.KryptoKittyEyeColor;

        LocalSlot.ClientToServer_SendPlayerInfo();

        SendTrackList();
        GotoState(States.WaitForTrackSelection);
    }

    /// <summary>
    /// Builds this slot's track list and sends it; it is also used to resend the list after a
    /// cancelled load.
    /// </summary>
    void SendTrackList()
    {
        var msg = new NetMsg.Quickplay.PlayerTrackListMsg();
        msg.PlayerLobbySlotIndex = LocalSlot.Index;
        Debug.Log("[QPClient] SendTrackList (Slot " + msg.PlayerLobbySlotIndex + ")");
        PopulatePlayerTracks(msg);

        m_parent.NetMan.client.Send(kMsgQuickplay_TrackList, msg);
    }

    /// <summary>
    /// Tells the server that this client has loaded the track and found the content frame.
    /// </summary>
    void SendReadyToRace()
    {
        var msg = new NetMsg.Quickplay.ClientToServerEventMsg();
        msg.PlayerLobbySlotIndex = LocalSlot.Index;
        Debug.Log("[QPClient] SendReadyToRace (Slot " + msg.PlayerLobbySlotIndex + ")");
        Client.Send(kMsgQuickplay_ReadyToRace, msg);
    }

    /// <summary>
    /// Reports the local finish time, in the units returned by RaceTime.FinishRace.
    /// </summary>
    void SendFinishedRace(float finishDuration)
    {
        var msg = new NetMsg.Race.ClientToServerEventMsg();
        msg.PlayerLobbySlotIndex = LocalSlot.Index;
        msg.RaceElapsedTime = finishDuration;
        Debug.Log("[QPClient] SendFinishedRace (Slot " + msg.PlayerLobbySlotIndex + ")");
        Client.Send(kMsgRace_FinishRace, msg);
    }

    /// <summary>
    /// Must run before these messages arrive, and binds each id to one handler. ReadyToRace and
    /// FinishRace ids are only sent by this class, never handled.
    /// </summary>
    public void RegisterMessageHandlers(NetworkClient client)
    {
        client.RegisterHandler(kMsgQuickplay_VehiclePower, OnMsg_PowerUpEvent);
        client.RegisterHandler(kMsgQuickplay_TimeoutToJoin, OnMsg_JoinTimeout);
        client.RegisterHandler(kMsgQuickplay_TrackList, OnMsg_ServerTrackList);
        client.RegisterHandler(kMsgQuickplay_SelectedTrack, OnMsg_TrackSelected);
        client.RegisterHandler(kMsgQuickplay_CancelSelectedTrack, OnMsg_CancelTrackSelected);
        client.RegisterHandler(kMsgRace_StartRace, OnMsg_StartRace);
        client.RegisterHandler(kMsgRace_EndRace, OnMsg_EndRace);
        client.RegisterHandler(kMsgRace_ForcedEndRaceTime, OnMsg_ForcedEndRaceTime);
    }

    /// <summary>
    /// Applies another player's power-up to the first non-null slot whose Index equals the
    /// message's UserIndex; if no slot matches, the message is dropped.
    /// </summary>
    public void OnMsg_PowerUpEvent(NetworkMessage msg)
    {
        var powerMsg = new NetMsg.Quickplay.PowerUpMsg();
        msg.ReadMessage(powerMsg);

        int playerIndex = powerMsg.UserIndex;
        string powerID = powerMsg.PowerID;

        // search for player 
        foreach (var slot in m_parent.Slots)
        {
            if (slot != null && (slot.Index == playerIndex))
            {
                // update vehpower to use new Power
                slot.PlayerVehicle.GetComponent<VehiclePower>().InitatePowerOverNetwork(powerID);
                return;
            }
        }
    }

    /// <summary>
    /// Stores the server-time join deadline that RemainingTimeToJoin counts down to. It may arrive
    /// before the local slot spawns, which only changes the log line.
    /// </summary>
    public void OnMsg_JoinTimeout(NetworkMessage msg)
    {
        var timeMsg = new NetMsg.Quickplay.TimeMsg();
        msg.ReadMessage(timeMsg);

        if (LocalSlot)
        {
            Debug.Log("[QPClient] OnMsg_JoinTimeout " + timeMsg.TimeOnServer.ToString("0.00") + " (slot " + LocalSlot.Index + ")");
        }
        else
        {
            Debug.Log("[QPClient] OnMsg_JoinTimeout " + timeMsg.TimeOnServer.ToString("0.00") + " (slot not spawned)");
        }

        m_joinTimeoutServerTime = timeMsg.TimeOnServer;
        Debug.Log("[QPClient] SERVER JOIN TIME: " + m_joinTimeoutServerTime);
    }

    /// <summary>
    /// Stores the whole received message as that slot's track list, using the message's slot index
    /// directly as the Slots array index; the lobby UI reads PlayerTrackIDs from it.
    /// </summary>
    public void OnMsg_ServerTrackList(NetworkMessage msg)
    {
        var trackListMsg = new NetMsg.Quickplay.PlayerTrackListMsg();
        msg.ReadMessage(trackListMsg);

        m_parent.Slots[trackListMsg.PlayerLobbySlotIndex].Tracks = trackListMsg;
    }

    /// <summary>
    /// Handles the server's chosen track: a null or empty id is logged and ignored; otherwise the
    /// lobby shows its thumbnail and loading begins.
    /// </summary>
    public void OnMsg_TrackSelected(NetworkMessage msg)
    {
        var selectedTrack = new NetMsg.Quickplay.SelectedTrackMsg();

        Debug.Log("[QPClient] OnMsg_TrackSelected (slot " + LocalSlot.Index + ")");

        msg.ReadMessage(selectedTrack);

        if (selectedTrack.TrackID == null || selectedTrack.TrackID == string.Empty)
        {
            Debug.LogError("[QPClient] Selected Track Missing!");
            return;
        }

        m_parent.LobbyUI.SelectIDToRace(selectedTrack.TrackID);

        LoadSelectedTrack(selectedTrack);
    }

    /// <summary>
    /// Only raises a flag; the cancellation is acted on when the pending load completes in
    /// LoadSelectedTrack's callback.
    /// </summary>
    public void OnMsg_CancelTrackSelected(NetworkMessage msg)
    {
        var eventMsg = new NetMsg.Quickplay.ServerToClientEventMsg();
        Debug.Log("[QPClient] OnMsg_CancelTrackSelected (slot " + LocalSlot.Index + ")");
        msg.ReadMessage(eventMsg);
        m_cancelTrackSelection = true;
    }

    /// <summary>
    /// Reads into the shared static message, switches to InRace and activates the track before
    /// notifying listeners. It then starts the race clock from the network start time and the
    /// countdown length.
    /// </summary>
    public void OnMsg_StartRace(NetworkMessage msg)
    {
        Debug.Log("[QPClient] OnMsg_StartRace (slot " + LocalSlot.Index + ")");

        msg.ReadMessage(s_StartRace);

        GotoState(States.InRace);

        m_parent.TrackManager.SetActive();

        if (m_parent.OnClientStartRace != null)
        {
            m_parent.OnClientStartRace.Invoke();
        }

        m_parent.RaceTime.StartRace(s_StartRace.RaceNetworkStartTime, s_StartRace.CountdownDuration);
    }

    public void OnMsg_EndRace(NetworkMessage msg)
    {
        Debug.Log("[QPClient] OnMsg_EndRace (slot " + LocalSlot.Index + ")");
        OnEndRace();
    }

    /// <summary>
    /// Starts the forced end countdown only while racing; once the local player has finished
    /// (InRace_WaitForEndRace), or in any other state, the message is ignored.
    /// </summary>
    public void OnMsg_ForcedEndRaceTime(NetworkMessage msg)
    {
        var eventMsg = new NetMsg.Quickplay.ForcedEndRaceTimeMsg();
        msg.ReadMessage(eventMsg);

        if (State == States.InRace)
        {
            m_parent.RaceTime.StartForcedEndTime();
        }
    }

    /// <summary>
    /// Shared by the end-race message and an in-race disconnect: moves to results, unloads the
    /// track and notifies listeners.
    /// </summary>
    private void OnEndRace()
    {
        Debug.Log("[QPClient] EndRace (slot " + LocalSlot.Index + ")");

        GotoState(States.RaceResults);

        m_parent.TrackManager.UnloadTrack();

        if (m_parent.OnClientEndRace != null)
        {
            m_parent.OnClientEndRace.Invoke();
        }
    }

    /// <summary>
    /// Fills msg with the profile id and two parallel arrays (ids and preferences at the same
    /// index), keeping only preferences whose TrackName is among the build scene paths. For
    /// example, preferences for A, B and C with only A and C in the build give two entries, A then
    /// C; with no matches both arrays are empty.
    /// </summary>
    public void PopulatePlayerTracks(NetMsg.Quickplay.PlayerTrackListMsg msg)
    {
        PlayerProfile profile = m_parent.LocalPlayerProxy.LocalPlayerProfile;
        msg.ID = profile.uniqueID;

        // select available tracks from local list
        List<PlayerProfile.TrackPrefs> localTrackPreferences = new List<PlayerProfile.TrackPrefs>(profile.GetTrackPreferences());

        // filter on the build tracks
        List<string> buildTracks = m_parent.TrackManager.GetBuildScenePaths();
        localTrackPreferences = localTrackPreferences.Where((PlayerProfile.TrackPrefs t) => { return buildTracks.Contains(t.TrackName); }).ToList();

        // populate tracks to msg
        msg.PlayerTrackIDs = new string[localTrackPreferences.Count];
        msg.PlayerTrackPreferences = new float[localTrackPreferences.Count];

        Debug.Log("[QPClient] PopTracks  ID=" + msg.ID);

        for (int i = 0; i < localTrackPreferences.Count; i++)
        {
            msg.PlayerTrackIDs[i] = localTrackPreferences[i].TrackID;
            msg.PlayerTrackPreferences[i] = localTrackPreferences[i].Preference;
            Debug.Log("[QPClient] PopTracks  [" + i + "]=" + msg.PlayerTrackIDs[i]);
        }
    }

    public void LoadSelectedTrack(NetMsg.Quickplay.SelectedTrackMsg selectedTrack)
    {
        Debug.Log("[QPClient] LoadSelectedTrack: TrackID=" + selectedTrack.TrackID);

        // Accepted only while waiting for a selection or for the race start; in any other state
        // the request is logged and dropped.
        if (m_state != States.WaitForTrackSelection && m_state != States.WaitForStartRace)
        {
            Debug.LogError("[QPClient] Unexpected ReceiveGameParameters callback in state " + m_state);
            return;
        }

        // Cleared before loading, so that only a cancel arriving during this load is seen by the
        // completion callback.
        m_cancelTrackSelection = false;

        m_parent.LoadRace();

        GotoState(States.LoadingTrack);

        // Load the track
        m_parent.TrackManager.LoadTrack(selectedTrack.TrackID, delegate (TrackDesc desc, TrackManager.TrackState state)
        {
            Debug.Log("[QPClient] LoadSelectedTrack Completed");

            if (m_cancelTrackSelection)
            {
                // Should be only happen when host disconneted right after loading request
                m_parent.TrackManager.UnloadTrack();
                GotoState(States.WaitForTrackSelection);
                SendTrackList();
            }
            else
            {
                m_parent.StartCoroutine(WaitForContentFrame());
            }
        });
    }

    //--------------------------------------------------------------------------------------------
    IEnumerator WaitForContentFrame()
    {
        Debug.Log("[QPClient] Waiting for ContentFrame...");
        var cameraTransform = GameObject.FindObjectOfType<ARCameraTransform>();

        while ((cameraTransform == null) || (cameraTransform.ContentFrameCube == null))
        {
            if (cameraTransform == null) cameraTransform = GameObject.FindObjectOfType<ARCameraTransform>();
            yield return null;
        }
        Debug.Log("[QPClient] ContentFrame Detected!");

        GotoState(States.WaitForStartRace);
        SendReadyToRace();
    }


    /// <summary>
    /// Static, so one instance is reused for every start message and shared by all instances of
    /// this class.
    /// </summary>
    static NetMsg.Race.StartMsg s_StartRace = new NetMsg.Race.StartMsg();

    bool m_cancelTrackSelection;

    /// <summary>
    /// Called when the local player finishes. The state changes first, so a later forced-end
    /// message is ignored; then the same finish time is given to the local slot and sent to the
    /// server.
    /// </summary>
    public void FinishRace()
    {
        GotoState(States.InRace_WaitForEndRace);

        float finishTime = m_parent.RaceTime.FinishRace();

        LocalSlot.OnFinishedRace(finishTime);
        SendFinishedRace(finishTime);
    }

    /// <summary>
    /// Unloads any loaded track when the client shuts down.
    /// </summary>
    public void Shutdown()
    {
        m_parent.TrackManager.UnloadTrack();
    }

    /// <summary>
    /// Before the race starts, a lost connection restarts matchmaking; during the race it ends the
    /// race locally; in RaceResults nothing happens.
    /// </summary>
    public void DisconnectedFromServer()
    {
        Debug.Log("[QPClient] DisconnectedFromServer");
        switch (m_state)
        {
            case States.WaitForLobbyPlayer:
            case States.WaitForTrackSelection:
            case States.LoadingTrack:
            case States.WaitForStartRace:
                m_parent.RestartMatchmaking();
                break;

            case States.InRace:
            case States.InRace_WaitForEndRace:
                OnEndRace();
                break;
        }
    }

    /// <summary>
    /// While no local slot exists, restarts matchmaking once more than WaitForLocalPlayerDuration
    /// has passed since construction. For example, if the client was built at time 5 with a limit
    /// of 10, the restart happens on the first frame after time 15.
    /// </summary>
    public void Update()
    {
        if (!LocalSlot)
        {
            float duration = Time.time - m_connectLocalTime;
            if (duration > m_parent.WaitForLocalPlayerDuration)
            {
                Debug.Log("[QPClient] LocalSlot is null for too long, likely joined a stale match.");
                m_parent.RestartMatchmaking();
            }
        }
    }
}
