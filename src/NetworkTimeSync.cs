/*
 * Keeps a client's estimate of the server clock. A connected client sends a SyncTimeMsg every
 * PingRequestDelay seconds; when it returns, the round trip feeds a rolling ping average and the
 * server's reported time sets m_serverTimeOffset. The server side only echoes requests back
 * stamped with its own Time.time. RegisterServerMessageHandlers or RegisterClientMessageHandlers
 * must be called for OnSyncTimeMsg to receive anything, and GetServerTimeFromLocalTime then gives
 * local time plus the offset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkTimeSync : MonoBehaviour
{
    public bool m_timeSyncEnabled = true;
    public NetworkManager NetMan;

    public float m_serverTimeOffset = 0f;

    //estimation
    List<float> m_pings;
    public float PingHistoryDuration = 3.0f;
    public float PingRequestDelay = 0.5f;

    private float m_pingAvg;

    private float m_pingRequestTime;

    //ui
    public Text NetworkTimeText;
    public Text ServerTimeOffset;

    /// <summary>
    /// The host has NetworkServer.active set, so IsClient returns false for it and it runs only the
    /// server path.
    /// </summary>
    public bool IsServer
    {
        get
        {
            return NetworkServer.active;
        }
    }
    public bool IsClient
    {
        get
        {
            if (IsServer)
            {
                return false;
            }
            var client = NetMan.client;
            if (client == null)
            {
                return false;
            }
            var connection = client.connection;
            if (connection == null)
            {
                return false;
            }

            // A client counts only once its connection is both connected and ready.
            return connection.isConnected && connection.isReady;
        }
    }
    /// <summary>
    /// Only the offset is reset on enable; any stored ping history is kept.
    /// </summary>
    private void OnEnable()
    {
        m_serverTimeOffset = 0f;
    }

    public void RegisterServerMessageHandlers()
    {
        NetworkServer.RegisterHandler(NetMsg.SyncTime, OnSyncTimeMsg);
    }

    public void RegisterClientMessageHandlers(NetworkClient client)
    {
        client.RegisterHandler(NetMsg.SyncTime, OnSyncTimeMsg);
    }

    public void OnSyncTimeMsg(NetworkMessage msg)
    {
        var syncTimeMsg = msg.ReadMessage<NetMsg.SyncTimeMsg>();
        // UpdatePing runs first so the offset below uses an average that already includes this
        // sample.
        if (IsClient)
        {
            UpdatePing(Time.time - syncTimeMsg.ClientTime);
            UpdateServerTimeOffset(syncTimeMsg.ServerTime);
        }
        if (IsServer)
        {
            syncTimeMsg.SendServerResponse(msg.conn, Time.time);
        }
    }

    //Returns a best guess for what server's time is from the local client's clock without requesting it from the server
    public float GetServerTimeFromLocalTime()
    {
        return Time.time + m_serverTimeOffset;
    }

    //Update server time offset with time received from server
    private void UpdateServerTimeOffset(float receivedServerTime)
    {
        //client->server->client, so one-way latency is half
        float latency = m_pingAvg / 2.0f;
        float serverTimeThen = receivedServerTime + latency; //server time plus how long it took to travel over to where we are now
        m_serverTimeOffset = serverTimeThen - Time.time;
    }

    private void UpdatePing(float ping)
    {
        if (m_pings == null)
        {
            m_pings = new List<float>();
        }

        // With the defaults 3.0 and 0.5 this is 6; trimming happens before adding, so up to 7
        // samples are averaged.
        int numPingsMax = (int)Mathf.Ceil(PingHistoryDuration / PingRequestDelay);

        while (m_pings.Count > numPingsMax)
        {
            m_pings.RemoveAt(0);
        }

        m_pings.Add(ping);
        m_pingAvg = 0f;
        foreach (var p in m_pings)
        {
            m_pingAvg += p;
        }

        // Count is at least 1 here because a sample was just added.
        m_pingAvg /= m_pings.Count;
    }

    public void Update()
    {
        if (IsClient)
        {
            UpdateClient();
        }
        if (IsServer)
        {
            UpdateServer();
        }
    }
    
    //for the clients - do pings and shit
    private void UpdateClient()
    {
        if (m_timeSyncEnabled)
        {
            // m_pingRequestTime starts at 0, so the first request goes out once Time.time exceeds
            // PingRequestDelay.
            float timeSinceLastSync = Time.time - m_pingRequestTime;
            if (timeSinceLastSync > PingRequestDelay)
            {
                NetMsg.SyncTimeMsg.SendClientRequest(NetMan.client, Time.time);
                m_pingRequestTime = Time.time;
            }   
        }

        var networkTime = GetServerTimeFromLocalTime();

        if (NetworkTimeText != null)
        {
            NetworkTimeText.text = "NetworkTime: " + networkTime.ToString("0.00") + " (ping " + m_pingAvg.ToString("0.00") + ")";
            ServerTimeOffset.text = "ServerTimeOffset: " + m_serverTimeOffset.ToString("0.00");
        }
    }

    /// <summary>
    /// The server never updates its own offset here, so its network time is its local time plus the
    /// stored offset, which is zero after OnEnable.
    /// </summary>
    private void UpdateServer()
    {   
        //Assume local time on the server is actually accurate & authoritative.
        var networkTime = GetServerTimeFromLocalTime();
        
        if (NetworkTimeText != null)
        {
            NetworkTimeText.text = "NetworkTime: " + networkTime.ToString("0.00");
        }
    }
}
