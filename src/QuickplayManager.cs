/*
 * Runs a networked quickplay race session on top of Unity's NetworkManager. On enable it builds a
 * matchmaker, which finds or creates a match and starts a client or a host. The network callbacks
 * then create the server-side and client-side managers, and Update pumps both of them each frame.
 * Shared state includes Slots, indexed by slot index, and serverSide and clientSide, which are
 * null while not running. Update also handles the AFK drop, the start-race timeout, the host's
 * periodic match-list check and the debug texts. Both exit paths stop the matcher, then the
 * network, then raise a UnityEvent.
 */
using static NetMsg.Quickplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuickplayManager : NetworkManager
{
    /// <summary>
    /// Start forces Auto in non-debug builds unless spectator mode is enabled, so Dev only survives
    /// in debug or spectator runs.
    /// </summary>
    public enum TrackSelectModes
    {
        Auto,
        Dev,
    }
    /// <summary>
    /// Joined to the product name to form MatchName, so builds with a different value search and
    /// create under a different name.
    /// </summary>
    public const string ProtocolVersion = "v1.1";

    public TrackSelectModes TrackSelectMode = TrackSelectModes.Auto;

    /// <summary>
    /// Gives the matchmaker, which only holds this object, a way to reach matchMaker, StartClient
    /// and StartHost.
    /// </summary>
    public NetworkManager NetMan { get { return this; } }

    public bool AutoTrackSelect { get { return TrackSelectMode == TrackSelectModes.Auto; } }
    public bool ManualDevTrackSelect { get { return TrackSelectMode == TrackSelectModes.Dev; } }

    public float MatchSearchTimeout = 15f;
    public float WaitForLocalPlayerDuration = 10f;
    public float WaitForPlayersDuration = 20f;
    /// <summary>
    /// Seconds Update lets the client sit in WaitForStartRace before it abandons the match.
    /// </summary>
    public float WaitForStartRaceDuration = 15f;
    /// <summary>
    /// Seconds without mouse or touch input during InRace before ShutdownAndReturnHome is called.
    /// </summary>
    public float AfkTimeUntilDrop = 20f;

    /// <summary>
    /// Sizes Slots on enable, becomes the match size in CreateMatch, and caps numPlayers in
    /// OnServerConnect.
    /// </summary>
    public uint MaxMatchPlayerCount = 4; 
    public uint MinMatchPlayerCount = 2;

    public float EndRaceDelay = 3f;

    private float m_afkTimer = 0f;

    private float m_waitForStartRaceTimer = 0f;

    /// <summary>
    /// Always 0, and it is passed as the rank to every ListMatches and CreateMatch call.
    /// </summary>
    public int PlayerRank { get { return 0; } }
    /// <summary>
    /// Counts non-null entries, so slots [A, null, B, null] give 2. Slots is null after OnDisable,
    /// and the foreach would then throw.
    /// </summary>
    public int PlayerCount {
        get
        {
            int count = 0;
            foreach (var s in Slots)
            {
                if (s != null)
                    count++;
            }
            return count;
        }
    }

    public NetworkTimeSync TimeSync;
    public QuickplayLobbyUI LobbyUI;
    public RaceTime RaceTime;
    public TrackManager TrackManager;
    public LocalPlayerProxy LocalPlayerProxy;

    public Text MatchMakerText;
    public Text ServerSideText;
    public Text ClientSideText;

    /// <summary>
    /// Filled by OnSlotSpawned at each slot's own Index. Vehicle slots are never stored here.
    /// </summary>
    public QuickplaySlot[] Slots;

    public QuickplaySlot PlayerLobbyPrefab;
    public GameObject PlayerVehiclePrefab;

    public UnityEvent OnClientRestartMatchmaking;
    public UnityEvent OnClientReturnHome;
    public UnityEvent OnClientLoadRace;
    public UnityEvent OnClientStartRace;
    public UnityEvent OnClientEndRace;

    /// <summary>
    /// Recreated on every enable. serverSide is set in OnStartServer and cleared in OnStopServer,
    /// and clientSide likewise by OnStartClient and OnStopClient.
    /// </summary>
    public QuickplayMatchMaker matcher;
    public QuickplayServerManager serverSide;
    public QuickplayClientManager clientSide;

    private void Start()
    {
        if(!Debug.isDebugBuild && !SpectatorMode.IsEnabled)
        {
            TrackSelectMode = TrackSelectModes.Auto;
        }
    }

    /// <summary>
    /// Resets the slots and both managers before ResetMatcher, because the matcher's constructor
    /// immediately starts listing matches.
    /// </summary>
    void OnEnable()
    {
        Slots = new QuickplaySlot[MaxMatchPlayerCount];

        serverSide = null;
        clientSide = null;

        ResetMatcher();
    }

    public void LoadRace()
    {
        OnClientLoadRace.Invoke();
    }

    /// <summary>
    /// Unloads the track and clears the slots and AFK timer, so a later enable starts fresh.
    /// </summary>
    void OnDisable()
    {
        this.TrackManager.UnloadTrack();

        Slots = null;

        m_afkTimer = 0f;
    }

    /// <summary>
    /// Only a hosting instance shuts down on quit, which lets its match be delisted through
    /// matcher.Shutdown.
    /// </summary>
    void OnApplicationQuit()
    {
        if (serverSide != null)
            ShutdownAndReturnHome();
    }
    
    private void ResetMatcher()
    {
        matcher = new QuickplayMatchMaker(this);
    }

    private float m_refreshTimer;
    private float m_matchListRefreshTime = 4f; 
    /// <summary>
    /// Order matters: the timers run first and may shut the network down, then the debug texts
    /// update, and serverSide and clientSide are pumped last.
    /// </summary>
    public void Update()
    {
        // AFK Timer
        if (clientSide != null && clientSide.State == QuickplayClientManager.States.InRace)
        {
            // In the editor a held mouse button resets the timer, and on device any touch does.
            // Because the reset comes before this frame's delta is added, the timer holds seconds
            // since the last input.
            if(Application.isEditor)
            {
                if(Input.GetMouseButton(0))
                {
                    m_afkTimer = 0f;
                }
            }
            else
            {
                if (Input.touchCount > 0)
                {
                    m_afkTimer = 0f;
                }
            }

            m_afkTimer += Time.deltaTime;

            // With the default 20, about 1200 frames at 60 fps without input drop the player home.
            if (m_afkTimer > AfkTimeUntilDrop)
            {
                ShutdownAndReturnHome();
            }

            // Once the forced end time has run out, FinishRace is called every frame for as long
            // as the client stays InRace.
            if(RaceTime.RaceForcedEndTime <= 0f)
            {
                clientSide.FinishRace();
            }
        }

        if (clientSide != null && clientSide.State == QuickplayClientManager.States.WaitForStartRace)
        {
            m_waitForStartRaceTimer += Time.deltaTime;

            // With the default 15 s, a host that has waited that long delists its match so no one
            // else joins it, then everyone restarts matchmaking.
            if(m_waitForStartRaceTimer > WaitForStartRaceDuration)
            {
                if (serverSide != null && matcher != null)
                {
                    matcher.DelistMatch();
                }

                RestartMatchmaking();

                m_waitForStartRaceTimer = 0f;
            }
        }
        else
        {
            m_waitForStartRaceTimer = 0f; // each wait for the start counts from its own beginning
        }

        // While a host waits for players, it re-lists every m_matchListRefreshTime seconds (4 by
        // default). If another match exists and this host has at most one player, it gives up its
        // own match. The loop reads the results of the previous refresh, because RefreshMatchList
        // fills RefreshedMatches asynchronously.
        if (serverSide != null && serverSide.State == QuickplayServerManager.States.WaitForAllJoinedAndTrackSelected)
        {
            m_refreshTimer += Time.deltaTime;
            if (m_refreshTimer > m_matchListRefreshTime)
            {
                m_refreshTimer = 0f;
                matcher.RefreshMatchList();

                Debug.Log("Current Match name: " + matcher.CurrentMatch);
                foreach (var match in matcher.RefreshedMatches)
                {
                    if (match.name != matcher.CurrentMatch)
                    {
                        Debug.Log("Match name: " + match.name);
                        if (PlayerCount <= 1)
                        {
                            RestartMatchmaking();
                            // Returning skips the server and client Update calls this frame,
                            // because the network has just been shut down.
                            return;
                        }
                    }
                    else
                    {
                        Debug.Log("Found current server match");
                    }
                }
            }
        }

        if (MatchMakerText != null)
        {
            if (matcher != null)
            {
                MatchMakerText.text = "Matcher: " + matcher.State.ToString();
                if (matcher.HasTimeout)
                    MatchMakerText.text += " (" + matcher.TimeRemaining.ToString("0.0") + ")";
            }
            else
            {
                MatchMakerText.text = string.Empty;
            }
        }

        if (ServerSideText != null)
        {
            if (serverSide != null)
            {
                ServerSideText.text = "Server: " + serverSide.State.ToString();
                if (serverSide.State == QuickplayServerManager.States.WaitForAllJoinedAndTrackSelected)
                    ServerSideText.text += " " + serverSide.RemainingTimeToJoin.ToString("0.00") + "s";
            }
            else
            {
                ServerSideText.text = "[No Server]";
            }
        }

        if (ClientSideText != null)
        {
            if (clientSide != null)
            {
                ClientSideText.text = "Client: " + clientSide.State.ToString();
                // LoadingProgress is a fraction, so 0.437 shows as 44%.
                if (clientSide.IsLoadingTrack)
                    ClientSideText.text += " " + Mathf.RoundToInt(TrackManager.LoadingProgress * 100f) + "%";
                else if (clientSide.State == QuickplayClientManager.States.WaitForTrackSelection)
                    ClientSideText.text += " " + clientSide.RemainingTimeToJoin.ToString("0.00") + "s";
            }
            else
            {
                ClientSideText.text = "[No Client]";
            }
        }

        // The server is pumped before the client, so on a host the client sees this frame's server
        // changes.
        if (serverSide != null)
            serverSide.Update();

        if (clientSide != null)
            clientSide.Update();
    }

    /// <summary>
    ///  (DEVELOPER USE ONLY)
    /// </summary>
    /// <param name="trackName">
    /// The name of the track the player wants the server to select as his own.
    /// </param>
    public void SelectDevTrack(string trackName)
    {
        if (clientSide == null)
        {
            Debug.LogWarning("[QPMan] SelectDevTrack failed due to no client.");
            return;
        }

        Debug.Log("[QPClient] SelectDevTrack " + trackName);

        // Looks up the track ID by name through the pack resource manager and sends only that ID
        // over the client's connection.
        SelectedTrackMsg trackMsg = new SelectedTrackMsg();
        trackMsg.TrackID = this.LocalPlayerProxy.PackResManager.GetTrackDescByName(trackName).ID;

        client.connection.Send(NetMsg.TrackSelected, trackMsg);
    }

    /// <summary>
    /// Forwards a power-up use to the server as a PowerUpMsg carrying the power ID and user index.
    /// </summary>
    public void SendPowerUpEvent(string powerID, int userIndex)
    {
        Debug.Log("UserIndex: " + userIndex + " launched attack.");
        var powerUpMsg = new PowerUpMsg();
        powerUpMsg.PowerID = powerID;
        powerUpMsg.UserIndex = userIndex;      
        client.Send(NetMsg.PowerUp, powerUpMsg);
    }

    public void SignalFinishedRace()
    {
        if (clientSide == null)
        {
            Debug.Log("[QPMan] SignalFinishedRace (ignored, no client)");
            return;
        }

        Debug.Log("[QPMan] SignalFinishedRace");
        clientSide.FinishRace();
    }

    public void SignalReturnHome()
    {
        Debug.Log("[QPMan] SignalReturnHome");
        ShutdownAndReturnHome();
    }

    /// <summary>
    /// Creates the server manager and registers its handlers together with the server side of time
    /// sync.
    /// </summary>
    public override void OnStartServer()
    {
        Debug.Log("[QPMan] OnStartServer");
        serverSide = new QuickplayServerManager(this);
        serverSide.RegisterMessageHandlers();

        TimeSync.RegisterServerMessageHandlers();
    }

    public override void OnStartClient(NetworkClient client)
    {
        Debug.Log("[QPMan] OnStartClient");
        clientSide = new QuickplayClientManager(this);
        clientSide.RegisterMessageHandlers(client);

        TimeSync.RegisterClientMessageHandlers(client);
    }

    /// <summary>
    /// Connections arriving when the match is full or closed to joining are dropped before any
    /// player is added.
    /// </summary>
    public override void OnServerConnect(NetworkConnection connection)
    {
        Debug.Log("[QPMan] OnServerConnect");

        if(numPlayers >= MaxMatchPlayerCount)
        {
            connection.Disconnect();
            return;
        }
        if(!serverSide.CanBeJoined)
        {
            connection.Disconnect();
            return;
        }
    }

    public override void OnClientSceneChanged(NetworkConnection connection)
    {
        Debug.Log("[QPMan] OnClientSceneChanged");
    }

    /// <summary>
    /// Marks the client ready before AddPlayer, since a client that is not ready cannot have
    /// objects spawned for it.
    /// </summary>
    public override void OnClientConnect(NetworkConnection connection)
    {
        Debug.Log("[QPMan] OnClientConnect");

        // ClientScene.Ready is necessary to complete the connection, sets the client as ready to spawn objects
        if (!ClientScene.ready)
            ClientScene.Ready(connection);

        clientSide.AddPlayer();
    }

    public override void OnClientDisconnect(NetworkConnection connection)
    {
        Debug.Log("[QPMan] OnClientDisconnect");

        if (clientSide != null)
            clientSide.DisconnectedFromServer();
    }

    /// <summary>
    /// Clears this connection's slots from server state before the base class destroys its players.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection connection)
    {
        Debug.Log("[QPMan] OnServerDisconnect");

        serverSide.RemovePlayersOnConnection(connection);

        base.OnServerDisconnect(connection);
    }

    public override void OnStopServer()
    {
        Debug.Log("[QPMan] OnStopServer");
        serverSide = null;

        base.OnStopServer();
    }

    public override void OnStopClient()
    {
        Debug.Log("[QPMan] OnStopClient");
        clientSide = null;

        base.OnStopClient();
    }

    /// <summary>
    /// If the match is closed, the request is ignored silently. If the connection already has more
    /// than one player controller, it gets LobbyAddPlayerFailed. Otherwise the server spawns the
    /// lobby player.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection connection, short playerControllerId)
    {
        Debug.Log("[QPMan] OnServerAddPlayer");

        if(!serverSide.CanBeJoined)
        {
            Debug.Log("[QPMan] OnServerAddPlayer: Can't be joined. Rejected!");
            return;
        }

        if(connection.playerControllers.Count > 1)
        {
            Debug.Log("[QPMan] OnServerAddPlayer: no more players for this connection. Rejected!");
            EmptyMessage msg = new EmptyMessage();
            connection.Send(UnityEngine.Networking.MsgType.LobbyAddPlayerFailed, msg);
            return;
        }

        serverSide.SpawnLobbyPlayer(connection, playerControllerId);
    }

    public override void OnServerRemovePlayer(NetworkConnection connection, PlayerController player)
    {
        Debug.Log("[QPMan] OnServerRemovePlayer");
        // The slot index comes from the QuickplaySlot on the player object, so every player object
        // must carry that component.
        int slotIndex = player.gameObject.GetComponent<QuickplaySlot>().Index;
        serverSide.RemovePlayer(slotIndex);
        base.OnServerRemovePlayer(connection, player);
    }

    /// <summary>
    /// Vehicle slots are only logged. Lobby slots are recorded at their index, and the local one is
    /// also handed to the client manager.
    /// </summary>
    public void OnSlotSpawned(QuickplaySlot slot)
    {
        if (slot.IsVehicle)
        {
            Debug.Log("[QPMan] OnSlotSpawned (Vehicle) (Slot " + slot.Index + ")");
            return;
        }

        Debug.Log("[QPMan] OnSlotSpawned (Slot " + slot.Index + ")");
        Slots[slot.Index] = slot;

        if (slot.IsLocalOrSinglePlayer)
        {
            clientSide.OnLocalSlotSpawned(slot);
        }
    }

    /// <summary>
    /// Shuts down the client first, then the matcher, which delists a hosted match and stops its
    /// coroutines, and then all networking. Only after that are listeners told to return home.
    /// </summary>
    public void ShutdownAndReturnHome()
    {
        Debug.Log("[QPMan] ShutdownAndReturnHome");
        if (clientSide != null)
            clientSide.Shutdown();

        matcher.Shutdown();

        NetworkManager.Shutdown();

        if(OnClientReturnHome != null)
            OnClientReturnHome.Invoke();
    }

    /// <summary>
    /// Same teardown as ShutdownAndReturnHome, except the client manager is not shut down and the
    /// restart event is raised instead.
    /// </summary>
    public void RestartMatchmaking()
    {
        matcher.Shutdown();

        NetworkManager.Shutdown();

        if (OnClientRestartMatchmaking != null)
            OnClientRestartMatchmaking.Invoke();
    }
}
