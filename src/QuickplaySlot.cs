/*
 * Keeps one player's quickplay race record in step between server and clients. It holds the
 * player's identity, vehicle appearance, links to the lobby player and vehicle objects, and finish
 * results as UNet SyncVars. A client sends its profile through ClientToServer_SendPlayerInfo. On a
 * host that call goes straight to Cmd_SendPlayerInfo; otherwise it travels as a command that
 * InvokeCmdCmd_SendPlayerInfo decodes on the server. The server stores values through the Network*
 * setters, which mark dirty bits. OnSerialize writes either every field or only the dirty ones in
 * a fixed bit order, and OnDeserialize must read them back in that same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class QuickplaySlot : NetworkBehaviour {
    /// <summary>
    /// Is this a vehicle slot, or a player slot?
    /// </summary>
    public bool IsVehicle;


    #region SLOTS
    /// <summary>
    /// Static method that gets a match slot from a gameobject.
    /// </summary>
    public static QuickplaySlot GetMatchSlot(GameObject go) {
        // GetComponent returns null when go has no QuickplaySlot; the MonoBehaviour overload then
        // returns null through its !cmp check.
        var slot = go.GetComponent<QuickplaySlot>();
        return GetMatchSlot(slot);
    }

    /// <summary>
    /// Static method that gets the lobby player's slot from any vehicle instance in the race.
    /// </summary>
    /// <param name="cmp">Any component on the slot's gameobject.</param>
    public static QuickplaySlot GetMatchSlot(MonoBehaviour cmp) {
        // Unity's bool conversion also treats a destroyed component as null, so a destroyed cmp
        // returns null here.
        if (!cmp) { return null; }

        QuickplaySlot slot = cmp.GetComponent<QuickplaySlot>();
        if (slot == null) { return null; }

        // The lookup goes through LobbyPlayer, so the result is the QuickplaySlot on the lobby
        // player object, not the slot found on cmp. It is null when LobbyPlayer is unset or that
        // object has no QuickplaySlot.
        GameObject netPlayer = slot.LobbyPlayer;
        if (netPlayer == null) {
            return null;
        }

        return netPlayer.GetComponent<QuickplaySlot>();
    }

    /// <summary>
    ///     Slot has no player
    /// </summary>
    public const byte Index_Undefined = 255;
    /// <summary>
    ///     Slot index on the server.
    /// </summary>
    [SyncVar]
    public byte Index = Index_Undefined;

    /// <summary>
    /// Each SyncVar here has its own dirty bit in the Network* setters, from 1 for Index through
    /// 8192 for RaceFinishPosition. Fields are written in that bit order.
    /// </summary>
    [SyncVar]
    public string PlayerID;
    [SyncVar]
    public int PlayerLevel;
    /// <summary>
    /// For the hooked fields, a pure client reaches the hook from OnDeserialize when a delta
    /// arrives. On a host, the Network* setter calls the hook directly before storing the value.
    /// </summary>
    [SyncVar(hook = "OnPlayerName")]
    public string PlayerName;

    [SyncVar(hook = "OnSkinID")]
    public string PlayerVehicleSkinID;
    [SyncVar(hook = "OnSkinColor")]
    public Color PlayerVehicleSkinColor;

    [SyncVar(hook = "OnKittyTexturePattern")]
    public string PlayerKittyVehicleTexturePatternName;
    [SyncVar(hook = "OnKittyPrimaryColor")]
    public Color PlayerKittyVehiclePrimaryColor;
    [SyncVar(hook = "OnKittySecondaryColor")]
    public Color PlayerKittyVehicleSecondaryColor;
    [SyncVar(hook = "OnKittyEyeColor")]
    public Color PlayerKittyVehicleEyeColor;

    /// <summary>
    /// Both object links are replicated as network ids. An initial snapshot keeps the ids in the
    /// ___ fields until PreStartClient resolves them into objects.
    /// </summary>
    [SyncVar]
    public GameObject LobbyPlayer;
    [SyncVar]
    public GameObject PlayerVehicle;

    /// <summary>
    /// Set by OnFinishedRace through NetworkRaceFinishDuration. SortRaceFinishPosition uses it as
    /// the main ranking key among finishers.
    /// </summary>
    [SyncVar]
    public float RaceFinishDuration = 0.0f;

    [SyncVar]
    public int RaceFinishPosition = 0;

    /// <summary>
    /// Not written by OnSerialize, so this component's sync does not replicate it.
    /// </summary>
    public NetMsg.Quickplay.PlayerTrackListMsg Tracks;

    /// <summary>
    /// Hold the ids read from the initial snapshot, because the matching objects can only be looked
    /// up later in PreStartClient.
    /// </summary>
    private NetworkInstanceId ___LobbyPlayerNetId;
    private NetworkInstanceId ___PlayerVehicleNetId;

    /// <summary>
    ///     Current drive component for the net player.
    /// </summary>
    private VehicleDrive Drive {
        // Looked up again on every access; nothing is cached.
        get { return GetComponent<VehicleDrive>(); }
    }

    /// <summary>
    /// Prefers the proxy held by this object's VehicleDrive and falls back to a scene-wide search.
    /// Each read repeats both lookups.
    /// </summary>
    private LocalPlayerProxy SceneProxy {
        get {
            if (Drive) {
                return Drive.SceneProxy;
            }

            return FindObjectOfType<LocalPlayerProxy>();
        }
    }

    /// <summary>
    /// The checks run in order. Any AIControl makes this false. With neither server nor client
    /// active, the slot counts as single player. A linked vehicle's slot decides next through its
    /// isLocalPlayer, and only then does this object's own isLocalPlayer decide.
    /// </summary>
    public bool IsLocalOrSinglePlayer {
        get {
            if (GetComponent<AIControl>()) {
                return false;
            }

            if (!isServer && !isClient) {
                return true;
            }

            if (PlayerVehicle) {
                return PlayerVehicle.GetComponent<QuickplaySlot>().isLocalPlayer;
            }

            return isLocalPlayer;
        }
    }

    /// <summary>
    /// Sends this object's current local field values to the server. Cmd_SendPlayerInfo then
    /// republishes them as SyncVars.
    /// </summary>
    public void ClientToServer_SendPlayerInfo() {
        CallCmd_SendPlayerInfo(
            PlayerID,
            PlayerLevel,
            PlayerName,
            PlayerVehicleSkinID,
            PlayerVehicleSkinColor,
            PlayerKittyVehicleTexturePatternName,
            PlayerKittyVehiclePrimaryColor,
            PlayerKittyVehicleSecondaryColor,
            PlayerKittyVehicleEyeColor
        );
    }

    /// <summary>
    /// Runs on the server. It assigns through the Network* setters rather than the fields, so dirty
    /// bits are set for the next delta and a host also fires the hooks locally.
    /// </summary>
    [Command(channel = 0)]
    private void Cmd_SendPlayerInfo(
        string playerID,
        int playerLevel,
        string playerName,
        string playerVehicleSkinID,
        Color playerVehicleSkinColor,
        string playerKittyVehicleTexturePattern,
        Color playerKittyVehiclePrimaryColor,
        Color playerKittyVehicleSecondaryColor,
        Color playerKittyVehicleEyeColor
    ) {
        NetworkPlayerID = playerID;
        NetworkPlayerLevel = playerLevel;
        NetworkPlayerName = playerName;
        NetworkPlayerVehicleSkinID = playerVehicleSkinID;
        NetworkPlayerVehicleSkinColor = playerVehicleSkinColor;
        NetworkPlayerKittyVehicleTexturePatternName = playerKittyVehicleTexturePattern;
        NetworkPlayerKittyVehiclePrimaryColor = playerKittyVehiclePrimaryColor;
        NetworkPlayerKittyVehicleSecondaryColor = playerKittyVehicleSecondaryColor;
        NetworkPlayerKittyVehicleEyeColor = playerKittyVehicleEyeColor;
    }

    /// <summary>
    ///     Network player name.
    /// </summary>
    private void OnPlayerName(string name) {
        // A hook logs and then stores through the setter. When the setter called it,
        // syncVarHookGuard is already true, so the setter does not re-enter the hook and only
        // stores. When OnDeserialize called it on a pure client, localClientActive is false, so
        // the setter also only stores.
        Debug.Log("[QPSlot] OnPlayerName " + name + " (Slot " + Index + ")");
        NetworkPlayerName = name;
    }

    /// <summary>
    ///     Network skin ID.
    /// </summary>
    private void OnSkinID(string id) {
        Debug.Log("[QPSlot] OnSkinID " + id + " (Slot " + Index + ")");
        NetworkPlayerVehicleSkinID = id;
    }

    /// <summary>
    ///     Network skin color.
    /// </summary>
    private void OnSkinColor(Color col) {
        Debug.Log("[QPSlot] OnSkinColor " + col + " (Slot " + Index + ")");
        NetworkPlayerVehicleSkinColor = col;
    }

    /// <summary>
    ///     Network Kitty texture pattern name.
    /// </summary>
    private void OnKittyTexturePattern(string texName) {
        Debug.Log("[QPSlot] OnKittyTexturePattern " + texName + " (Slot " + Index + ")");
        NetworkPlayerKittyVehicleTexturePatternName = texName;
    }

    /// <summary>
    ///     Network Kitty primary color.
    /// </summary>
    private void OnKittyPrimaryColor(Color col) {
        Debug.Log("[QPSlot] OnKittyPrimaryColor " + col + " (Slot " + Index + ")");
        NetworkPlayerKittyVehiclePrimaryColor = col;
    }

    /// <summary>
    ///     Network Kitty secondary color.
    /// </summary>
    private void OnKittySecondaryColor(Color col) {
        Debug.Log("[QPSlot] OnKittySecondaryColor " + col + " (Slot " + Index + ")");
        NetworkPlayerKittyVehicleSecondaryColor = col;
    }

    /// <summary>
    ///     Network Kitty eye color.
    /// </summary>
    private void OnKittyEyeColor(Color col) {
        Debug.Log("[QPSlot] OnKittyEyeColor " + col + " (Slot " + Index + ")");
        NetworkPlayerKittyVehicleEyeColor = col;
    }

    /// <summary>
    /// Logging only; this slot has become the local player's object.
    /// </summary>
    public override void OnStartLocalPlayer() {
        Debug.Log("[QPSlot] OnStartLocalPlayer (Slot " + Index + ")");
    }

    private void OnClientStart() {
        Debug.Log("[QPSlot] OnClientStart (Slot " + Index + ")");
    }

    /// <summary>
    /// Registers with NetMan only when the proxy exists, NetMan is active and enabled, and Index
    /// has been assigned. A slot still at Index_Undefined (255) is not reported.
    /// </summary>
    private void Start() {
        // Notify the quickplay session (netman) that this slot has spawned.
        if (SceneProxy && SceneProxy.NetMan && SceneProxy.NetMan.isActiveAndEnabled && Index != Index_Undefined) {
            Debug.Log("[QPSlot] Start (Slot " + Index + ")");
            SceneProxy.NetMan.OnSlotSpawned(this);
        }
    }

    private void OnEnable() {
        Debug.Log("[QPSlot] OnEnable (Slot " + Index + ")");
    }

    private void OnDisable() {
        Debug.Log("[QPSlot] OnDisable (Slot " + Index + ")");
    }

    /// <summary>
    ///     Destroys this slot's vehicle and lobby player on the server.
    /// </summary>
    public void OnRemove() {
        // NetworkServer.Destroy removes the object on the server and all clients. The vehicle is
        // destroyed first, then the lobby player.
        Debug.Log("[QPSlot] OnRemove (Slot " + Index + ")");
        if (PlayerVehicle != null) {
            NetworkServer.Destroy(PlayerVehicle);
        }

        // Make sure the lobby player instance is destroyed too.
        if (LobbyPlayer) {
            NetworkServer.Destroy(LobbyPlayer.gameObject);
        }
    }
    #endregion

    #region Synced state machine and race finish / position
    /// <summary>
    /// Listed in race lifecycle order. Only the On* methods below change the state, and they do not
    /// check which state came before.
    /// </summary>
    public enum States {
        PreRace_WaitForTrack,
        PreRace_TrackLoaded_ReadyToRace,
        Racing,
        FinishedRace,
        ReadyForLobby
    }

    /// <summary>
    /// Not a SyncVar and not serialized, so each peer must call the On* methods itself to keep its
    /// own copy current.
    /// </summary>
    private States m_state = States.PreRace_WaitForTrack;
    public States State {
        get { return m_state; }
    }

    public bool FinishedRace {
        get { return m_state == States.FinishedRace; }
    }

    /// <summary>
    /// Null entries are skipped, and an empty array gives true. Example: [Racing, null, Racing]
    /// checked against Racing returns true, but [Racing, FinishedRace] returns false.
    /// </summary>
    public static bool AllSlotsInState(QuickplaySlot[] slots, States state) {
        foreach (QuickplaySlot slot in slots) {
            if (slot != null && slot.State != state) {
                return false;
            }
        }

        return true;
    }

    public void OnEnterLobby() {
        m_state = States.PreRace_WaitForTrack;
    }

    public void OnReadyToRace() {
        m_state = States.PreRace_TrackLoaded_ReadyToRace;
    }

    /// <summary>
    /// Changes the local state and syncs the duration through its setter (dirty bit 4096). The
    /// state itself is not sent.
    /// </summary>
    public void OnFinishedRace(float finishDuration) {
        m_state = States.FinishedRace;
        NetworkRaceFinishDuration = finishDuration;
    }

    public void OnReadyForLobby() {
        m_state = States.ReadyForLobby;
    }

    /// <summary>
    ///     Ascending order by player race finish time. Push everyone that did not finish to the end of the list.
    /// </summary>
    public static int SortRaceFinishPosition(QuickplaySlot a, QuickplaySlot b) {
        // Order by DNF first.
        if (!a.FinishedRace && !b.FinishedRace) {
            // Two unfinished slots compare equal with no index tie-break, so their order among
            // themselves depends on the sort algorithm.
            return 0;
        }

        // Finishers always rank ahead of slots that did not finish.
        if (a.FinishedRace && !b.FinishedRace) {
            return -1;
        }
        else if (!a.FinishedRace && b.FinishedRace) {
            return 1;
        }

        // Order by duration.
        if (a.RaceFinishDuration < b.RaceFinishDuration) { return -1; }
        // Example: a at 62.5 and b at 60.1 returns 1, so b ranks ahead of a.
        if (a.RaceFinishDuration > b.RaceFinishDuration) { return 1; }

        // Order by slot index.
        if (a.Index < b.Index) { return -1; }
        // Last tie-break is the slot Index. Equal 60.0 times with Index 1 and 3 returns -1, so
        // slot 1 comes first; equal indices return 0.
        return a.Index == b.Index ? 0 : 1;
    }
    #endregion

    private void UNetVersion() { }

    #region Accessors for networked fields.
    /// <summary>
    ///     Getter and setter for the networked slot index.
    /// </summary>
    public byte NetworkIndex {
        get { return Index; }
        // Stores the value and marks bit 1, so the next delta from OnSerialize carries Index.
        set { SetSyncVar(value, ref Index, 1u); }
    }

    /// <summary>
    ///     Getter and setter for the networked player ID.
    /// </summary>
    public string NetworkPlayerID {
        get { return PlayerID; }
        set { SetSyncVar(value, ref PlayerID, 2u); }
    }

    /// <summary>
    ///     Getter and setter for the networked player level.
    /// </summary>
    public int NetworkPlayerLevel {
        get { return PlayerLevel; }
        set { SetSyncVar(value, ref PlayerLevel, 4u); }
    }

    /// <summary>
    ///     Getter and setter for the networked player name.
    /// </summary>
    public string NetworkPlayerName {
        get { return PlayerName; }
        set {
            // On a host, the local client never deserializes its own server objects, so the setter
            // runs the hook itself. The guard stops the hook's own write back through this setter
            // from calling it again.
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnPlayerName(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerName, 8u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked skin ID.
    /// </summary>
    public string NetworkPlayerVehicleSkinID {
        get { return PlayerVehicleSkinID; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnSkinID(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerVehicleSkinID, 16u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked skin color setting.
    /// </summary>
    public Color NetworkPlayerVehicleSkinColor {
        get { return PlayerVehicleSkinColor; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnSkinColor(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerVehicleSkinColor, 32u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked Kitty texture pattern name.
    /// </summary>
    public string NetworkPlayerKittyVehicleTexturePatternName {
        get { return PlayerKittyVehicleTexturePatternName; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnKittyTexturePattern(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerKittyVehicleTexturePatternName, 64u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked Kitty primary color.
    /// </summary>
    public Color NetworkPlayerKittyVehiclePrimaryColor {
        get { return PlayerKittyVehiclePrimaryColor; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnKittyPrimaryColor(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerKittyVehiclePrimaryColor, 128u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked Kitty secondary color.
    /// </summary>
    public Color NetworkPlayerKittyVehicleSecondaryColor {
        get { return PlayerKittyVehicleSecondaryColor; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnKittySecondaryColor(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerKittyVehicleSecondaryColor, 256u);
        }
    }

    /// <summary>
    ///     Getter and setter for the networked Kitty eye color.
    /// </summary>
    public Color NetworkPlayerKittyVehicleEyeColor {
        get { return PlayerKittyVehicleEyeColor; }
        set {
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnKittyEyeColor(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref PlayerKittyVehicleEyeColor, 512u);
        }
    }

    /// <summary>
    ///     Getter for the networked net profile gameObject.
    /// </summary>
    public GameObject NetworkLobbyPlayer {
        get { return LobbyPlayer; }
        // Besides storing the object, this records its network id in ___LobbyPlayerNetId under bit
        // 1024.
        set { SetSyncVarGameObject(value, ref LobbyPlayer, 1024u, ref ___LobbyPlayerNetId); }
    }

    /// <summary>
    ///     Getter for the networked vehicle gameObject.
    /// </summary>
    public GameObject NetworkPlayerVehicle {
        get { return PlayerVehicle; }
        set { SetSyncVarGameObject(value, ref PlayerVehicle, 2048u, ref ___PlayerVehicleNetId); }
    }

    /// <summary>
    ///     Getter and setter for the record race finish time networked variable.
    /// </summary>
    public float NetworkRaceFinishDuration {
        get { return RaceFinishDuration; }
        // Bit 4096. OnFinishedRace writes through here so the finish time reaches clients.
        set { SetSyncVar(value, ref RaceFinishDuration, 4096u); }
    }

    /// <summary>
    ///     Getter and setter for the race position networked variable.
    /// </summary>
    public int NetworkRaceFinishPosition {
        get { return RaceFinishPosition; }
        // Bit 8192, the highest bit this class writes or reads.
        set { SetSyncVar(value, ref RaceFinishPosition, 8192u); }
    }
    #endregion

    #region RPC Handlers
    /// <summary>
    /// This id routes the command. CallCmd writes it, and the static constructor registers the
    /// invoke delegate under the same id, so the two must match.
    /// </summary>
    static int kCmdCmd_SendPlayerInfo = -1373268265;

    /// <summary>
    /// Decodes the arguments in exactly the order CallCmd_SendPlayerInfo writes them. The level
    /// round-trips through uint: -1 is sent as 4294967295 and cast back to -1.
    /// </summary>
    protected static void InvokeCmdCmd_SendPlayerInfo(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkServer.active) {
            Debug.LogError("Command Cmd_SendPlayerInfo called on client.");
            return;
        }
        (obj as QuickplaySlot).Cmd_SendPlayerInfo(
            reader.ReadString(),
            (int) reader.ReadPackedUInt32(),
            reader.ReadString(),
            reader.ReadString(),
            reader.ReadColor(),
            reader.ReadString(),
            reader.ReadColor(),
            reader.ReadColor(),
            reader.ReadColor()
        );
    }

    public void CallCmd_SendPlayerInfo(
        string playerID,
        int playerLevel,
        string playerName,
        string playerVehicleSkinID,
        Color playerVehicleSkinColor,
        string playerKittyVehicleTexturePattern,
        Color playerKittyVehiclePrimaryColor,
        Color playerKittyVehicleSecondaryColor,
        Color playerKittyVehicleEyeColor
    ) {
        // Needs an active client. On a dedicated server this only logs an error and sends nothing.
        if (!NetworkClient.active) {
            Debug.LogError("Command function Cmd_SendPlayerInfo called on server.");
            return;
        }

        // A host is both server and client, so it runs the command body directly without
        // serializing anything.
        if (isServer) {
            Cmd_SendPlayerInfo(
                playerID,
                playerLevel,
                playerName,
                playerVehicleSkinID,
                playerVehicleSkinColor,
                playerKittyVehicleTexturePattern,
                playerKittyVehiclePrimaryColor,
                playerKittyVehicleSecondaryColor,
                playerKittyVehicleEyeColor
            );
            return;
        }

        // The payload after the header (hash, this object's netId, then the arguments) must keep
        // the read order of InvokeCmdCmd_SendPlayerInfo.
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short) 0);
        writer.Write((short) 5);
        writer.WritePackedUInt32((uint) kCmdCmd_SendPlayerInfo);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(playerID);
        writer.WritePackedUInt32((uint) playerLevel);
        writer.Write(playerName);
        writer.Write(playerVehicleSkinID);
        writer.Write(playerVehicleSkinColor);
        writer.Write(playerKittyVehicleTexturePattern);
        writer.Write(playerKittyVehiclePrimaryColor);
        writer.Write(playerKittyVehicleSecondaryColor);
        writer.Write(playerKittyVehicleEyeColor);
        // Sent on channel 0, matching the channel in the Command attribute.
        SendCommandInternal(writer, 0, "Cmd_SendPlayerInfo");
    }

    /// <summary>
    /// Runs once per type before first use. It maps the command id to its decoder and registers
    /// this behaviour's name for the network CRC check.
    /// </summary>
    static QuickplaySlot() {
        RegisterCommandDelegate(typeof(QuickplaySlot), kCmdCmd_SendPlayerInfo, InvokeCmdCmd_SendPlayerInfo);
        NetworkCRC.RegisterBehaviour("QuickplaySlot", 0);
    }
    #endregion

    #region Marshal and unmarshal.
    /// <summary>
    /// With forceAll, every field is written in bit order and true is returned. Otherwise the dirty
    /// mask is written once, before the first dirty field, followed by each dirty field in
    /// ascending bit order. Example: bits 8 and 4096 dirty gives mask 4104, then PlayerName, then
    /// RaceFinishDuration.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        if (forceAll) {
            writer.WritePackedUInt32((uint) Index);
            writer.Write(PlayerID);
            writer.WritePackedUInt32((uint) PlayerLevel);
            writer.Write(PlayerName);
            writer.Write(PlayerVehicleSkinID);
            writer.Write(PlayerVehicleSkinColor);
            writer.Write(PlayerKittyVehicleTexturePatternName);
            writer.Write(PlayerKittyVehiclePrimaryColor);
            writer.Write(PlayerKittyVehicleSecondaryColor);
            writer.Write(PlayerKittyVehicleEyeColor);
            // Writing a GameObject puts its network id on the wire, which the initial-state reader
            // takes back with ReadNetworkId.
            writer.Write(LobbyPlayer);
            writer.Write(PlayerVehicle);
            writer.Write(RaceFinishDuration);
            writer.WritePackedUInt32((uint) RaceFinishPosition);
            return true;
        }

        // Tracks whether the mask has already been written, so it appears exactly once ahead of
        // the fields.
        bool wroteSyncVar = false;
        if ((syncVarDirtyBits & 1u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.WritePackedUInt32((uint) Index);
        }

        if ((syncVarDirtyBits & 2u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerID);
        }

        if ((syncVarDirtyBits & 4u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.WritePackedUInt32((uint) PlayerLevel);
        }

        if ((syncVarDirtyBits & 8u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerName);
        }

        if ((syncVarDirtyBits & 16u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerVehicleSkinID);
        }

        if ((syncVarDirtyBits & 32u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerVehicleSkinColor);
        }

        if ((syncVarDirtyBits & 64u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerKittyVehicleTexturePatternName);
        }

        if ((syncVarDirtyBits & 128u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerKittyVehiclePrimaryColor);
        }

        if ((syncVarDirtyBits & 256u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerKittyVehicleSecondaryColor);
        }

        if ((syncVarDirtyBits & 512u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerKittyVehicleEyeColor);
        }

        if ((syncVarDirtyBits & 1024u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(LobbyPlayer);
        }

        if ((syncVarDirtyBits & 2048u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(PlayerVehicle);
        }

        if ((syncVarDirtyBits & 4096u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.Write(RaceFinishDuration);
        }

        if ((syncVarDirtyBits & 8192u) != 0u) {
            if (!wroteSyncVar) {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }

            writer.WritePackedUInt32((uint) RaceFinishPosition);
        }

        if (wroteSyncVar) {
            return true;
        }

        // With none of these bits dirty, the mask is still written so the reader's first
        // ReadPackedUInt32 has data. Returning false reports that no field changed.
        writer.WritePackedUInt32(syncVarDirtyBits);
        return false;
    }

    /// <summary>
    ///     Handled by the networked serializer.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        // Must mirror the forceAll branch field for field. Hooks are not called here; values are
        // assigned directly, and the object links stay as ids for PreStartClient.
        if (initialState) {
            Index = (byte) reader.ReadPackedUInt32();
            PlayerID = reader.ReadString();
            PlayerLevel = (int) reader.ReadPackedUInt32();
            PlayerName = reader.ReadString();
            PlayerVehicleSkinID = reader.ReadString();
            PlayerVehicleSkinColor = reader.ReadColor();
            PlayerKittyVehicleTexturePatternName = reader.ReadString();
            PlayerKittyVehiclePrimaryColor = reader.ReadColor();
            PlayerKittyVehicleSecondaryColor = reader.ReadColor();
            PlayerKittyVehicleEyeColor = reader.ReadColor();
            ___LobbyPlayerNetId = reader.ReadNetworkId();
            ___PlayerVehicleNetId = reader.ReadNetworkId();
            RaceFinishDuration = reader.ReadSingle();
            RaceFinishPosition = (int) reader.ReadPackedUInt32();
            return;
        }

        // Reads the mask, then each flagged field in the same ascending order OnSerialize wrote
        // them. The appearance and name fields go through their hooks, which log and store.
        int dirtyBits = (int) reader.ReadPackedUInt32();
        if ((dirtyBits & 1) != 0)              { Index = (byte) reader.ReadPackedUInt32(); }
        if ((dirtyBits & 2) != 0)              { PlayerID = reader.ReadString(); }
        if ((dirtyBits & 4) != 0)              { PlayerLevel = (int) reader.ReadPackedUInt32(); }
        if ((dirtyBits & 8) != 0)              { OnPlayerName(reader.ReadString()); }
        if ((dirtyBits & 16) != 0)             { OnSkinID(reader.ReadString()); }
        if ((dirtyBits & 32) != 0)             { OnSkinColor(reader.ReadColor()); }
        if ((dirtyBits & 64) != 0)             { OnKittyTexturePattern(reader.ReadString()); }
        if ((dirtyBits & 128) != 0)            { OnKittyPrimaryColor(reader.ReadColor()); }
        if ((dirtyBits & 256) != 0)            { OnKittySecondaryColor(reader.ReadColor()); }
        if ((dirtyBits & 512) != 0)            { OnKittyEyeColor(reader.ReadColor()); }
        // Delta updates resolve the object right away from its id, unlike the initial state, which
        // waits for PreStartClient.
        if ((dirtyBits & 1024) != 0)           { LobbyPlayer = reader.ReadGameObject(); }
        if ((dirtyBits & 2048) != 0)           { PlayerVehicle = reader.ReadGameObject(); }
        if ((dirtyBits & 4096) != 0)           { RaceFinishDuration = reader.ReadSingle(); }
        if ((dirtyBits & 8192) != 0)           { RaceFinishPosition = (int) reader.ReadPackedUInt32(); }
    }

    /// <summary>
    /// Turns the ids saved from the initial snapshot into local objects. An empty id means no link
    /// was sent, so that field is left untouched.
    /// </summary>
    public override void PreStartClient() {
        if (!___LobbyPlayerNetId.IsEmpty()) {
            NetworkLobbyPlayer = ClientScene.FindLocalObject(___LobbyPlayerNetId);
        }

        if (!___PlayerVehicleNetId.IsEmpty()) {
            NetworkPlayerVehicle = ClientScene.FindLocalObject(___PlayerVehicleNetId);
        }
    }
    #endregion
}
