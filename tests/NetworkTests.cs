// UNet stand-in over TCP in one process (a server-only manager and a client manager on loopback) and the
// matchmaker client against the Services program hosted in the test process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Xunit;

public class NetworkTests
{
    // Runs frames (real time: the sockets and HTTP answer on other threads) until done, at most 5 s.
    static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000) { Engine.Step(Engine.DefaultDeltaTime); Thread.Sleep(5); }
        Assert.True(done());
    }

    static GameObject OnClient(GameObject onServer) => ClientScene.FindLocalObject(onServer.GetComponent<NetworkIdentity>().netId);

    static GameObject Prefab(string name, Action<GameObject> build) => Engine.CreatePrefab(name, go =>
    {
        go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
        build(go);
    });

    [Fact]
    public void TcpClientGetsMessagesSpawnsSyncVarsCommandsAndRpcs()
    {
        Engine.Reset();
        var lobby = Prefab("LobbyPlayer", go => go.AddComponent<QuickplaySlot>());
        var car = Prefab("NetVehicle", go =>
        {
            go.AddComponent<Rigidbody>();
            var sync = go.AddComponent<VehicleNetSync>();
            (sync.drive = go.AddComponent<VehicleDrive>()).enabled = false;
            (sync.aim = go.AddComponent<VehicleAim>()).enabled = false;
        });
        NetworkManager server = null, client = null;
        Engine.RegisterScene("Net", () =>
        {
            server = new GameObject("Server").AddComponent<NetworkManager>();
            client = new GameObject("Client").AddComponent<NetworkManager>();
            foreach (var m in new[] { server, client }) { m.playerPrefab = lobby; m.spawnPrefabs.Add(car); m.networkAddress = "127.0.0.1"; }
        });
        Engine.LoadScene("Net");
        server.networkPort = client.networkPort = TestHost.FreePort();
        server.StartServer();
        client.StartClient();

        // Connect, ready, AddPlayer: the client gets its own copy of the server's player object.
        Until(() => client.client.connection.playerControllers.Count > 0);
        var conn = NetworkServer.connections[0];
        var serverSlot = conn.playerControllers[0].gameObject.GetComponent<QuickplaySlot>();
        var clientSlot = OnClient(serverSlot.gameObject).GetComponent<QuickplaySlot>();
        Assert.NotSame(serverSlot, clientSlot);
        Assert.True(clientSlot.isLocalPlayer && clientSlot.hasAuthority && !serverSlot.isLocalPlayer);

        // Messages both ways with the game's own message class.
        NetMsg.SyncTimeMsg answer = null;
        NetworkServer.RegisterHandler(NetMsg.SyncTime, m => m.ReadMessage<NetMsg.SyncTimeMsg>().SendServerResponse(m.conn, 42f));
        client.client.RegisterHandler(NetMsg.SyncTime, m => answer = m.ReadMessage<NetMsg.SyncTimeMsg>());
        NetMsg.SyncTimeMsg.SendClientRequest(client.client, 1.5f);
        Until(() => answer != null);
        Assert.Equal((1.5f, 42f), (answer.ClientTime, answer.ServerTime));

        // A Command runs on the server's object; SyncVar changes come back; a later spawn carries its initial state.
        clientSlot.CallCmd_SendPlayerInfo("id-1", 7, "Bob", "skin", Color.red, "", Color.white, Color.white, Color.white);
        Until(() => serverSlot.PlayerName == "Bob");
        Assert.Equal(7, serverSlot.PlayerLevel);
        serverSlot.NetworkIndex = 2;
        Until(() => clientSlot.Index == 2);
        var other = UnityEngine.Object.Instantiate(lobby);
        other.GetComponent<QuickplaySlot>().NetworkPlayerName = "Ann";
        NetworkServer.Spawn(other);
        Until(() => OnClient(other) != null);
        Assert.Equal("Ann", OnClient(other).GetComponent<QuickplaySlot>().PlayerName);

        // The race vehicle replaces the lobby player; a server vehicle's ClientRpc moves the client's copy.
        var mine = UnityEngine.Object.Instantiate(car);
        NetworkServer.ReplacePlayerForConnection(conn, mine, 0);
        var theirs = UnityEngine.Object.Instantiate(car);
        NetworkServer.Spawn(theirs);
        Until(() => OnClient(theirs) != null && OnClient(mine) != null);
        Assert.True(OnClient(mine).GetComponent<VehicleNetSync>().hasAuthority);
        var copy = OnClient(theirs).GetComponent<VehicleNetSync>();
        Assert.False(copy.hasAuthority);
        theirs.GetComponent<VehicleNetSync>().CallRpc_SyncServerToNonOwningClients(new VehicleNetState { ServerTime = 1f, Pos = new Vector3(3, 0, 0), LinVelo = Vector3.forward, AimPos = Vector3.one, Drive = true });
        Until(() => copy.drive.Drive);
        Assert.Equal((Vector3.forward, Vector3.one), (copy.GetComponent<Rigidbody>().velocity, copy.aim.Pos));

        // Destroy reaches the client; the server dropping the connection stops the client and its objects go.
        NetworkServer.Destroy(other);
        Until(() => ClientScene.objects.Count == 3);
        conn.Disconnect();
        Until(() => client.client == null);
        Assert.Empty(ClientScene.objects);
        Assert.Empty(NetworkServer.connections);
        Engine.Reset();
    }

    [Fact]
    public async System.Threading.Tasks.Task MatchmakerCreatesListsJoinsAndDelistsThroughTheService()
    {
        Engine.Reset();
        int port = TestHost.FreePort();
        var app = Services.Program.Build(new[] { "--port", port.ToString() });
        await app.StartAsync();
        var manager = new GameObject("Net").AddComponent<NetworkManager>();
        manager.matchHost = "127.0.0.1";
        manager.matchPort = port;
        manager.StartMatchMaker();
        var mm = manager.matchMaker;
        string name = "Race.v1.1 " + Guid.NewGuid();

        MatchInfo created = null, joined = null;
        List<MatchInfoSnapshot> found = null;
        mm.CreateMatch(name, 2, true, "", "", "", 0, 0, (ok, info, m) => created = m);
        Until(() => created != null);
        mm.ListMatches(0, 10, name, true, 0, 0, (ok, info, list) => found = list);
        Until(() => found != null);
        Assert.Equal((name, 1, 2), (found[0].name, found[0].currentSize, found[0].maxSize));
        mm.JoinMatch(found[0].networkId, "", "", "", 0, 0, (ok, info, m) => joined = m);
        Until(() => joined != null);
        Assert.Equal(("127.0.0.1", created.port, created.networkId), (joined.address, joined.port, joined.networkId));
        Assert.True(created.port > 0 && joined.nodeId != created.nodeId);

        // A full match cannot be joined; a delisted one is not listed.
        string error = null;
        mm.JoinMatch(created.networkId, "", "", "", 0, 0, (ok, info, m) => error = ok ? "joined" : info);
        Until(() => error != null);
        Assert.Equal("Match is full", error);
        bool? delisted = null;
        mm.SetMatchAttributes(created.networkId, false, 0, (ok, info) => delisted = ok);
        Until(() => delisted != null);
        found = null;
        mm.ListMatches(0, 10, name, true, 0, 0, (ok, info, list) => found = list);
        Until(() => found != null);
        Assert.Empty(found);

        // No service answering: the callback reports failure.
        manager.matchPort = TestHost.FreePort();
        manager.StartMatchMaker();
        bool? success = null;
        manager.matchMaker.CreateMatch(name, 2, true, "", "", "", 0, 0, (ok, info, m) => success = ok);
        Until(() => success != null);
        Assert.False(success);
        await app.StopAsync();
        Engine.Reset();
    }
}
