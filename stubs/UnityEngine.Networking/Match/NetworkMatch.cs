// Stand-in for UnityEngine.Networking.Match (Unity is not here): NetworkMatch, MatchInfo, MatchInfoSnapshot and
// the response delegates. NetworkMatch posts the matchmaker's requests as JSON to the service at baseUri
// (stubs/Services; NetworkManager sets it from matchHost / matchPort, whose default MATCH_SERVICE gives, "host:port",
// else 127.0.0.1:5050); each callback comes on a later frame from a coroutine on the NetworkMatch, with success
// false when the service fails or does not answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public delegate void BasicResponseDelegate(bool success, string extendedInfo);
    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class MatchInfo
    {
        public string address { get; internal set; }
        public int port { get; internal set; }
        public int domain { get; internal set; }
        public NetworkID networkId { get; internal set; }
        public NodeID nodeId { get; internal set; }
        public bool usingRelay { get; internal set; }
        public override string ToString() => networkId + " @ " + address + ":" + port + " [" + nodeId + "]";
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; internal set; }
        public NodeID hostNodeId { get; internal set; }
        public string name { get; internal set; }
        public int maxSize { get; internal set; }
        public int currentSize { get; internal set; }
        public bool isPrivate { get; internal set; }
    }

    public class NetworkMatch : MonoBehaviour
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static readonly string[] s_Service = (Environment.GetEnvironmentVariable("MATCH_SERVICE") is string s && s.Contains(':') ? s : "127.0.0.1:5050").Split(':');
        internal static string DefaultHost => s_Service[0];
        internal static int DefaultPort => int.Parse(s_Service[1]);

        /// <summary>
        /// Plain HTTP to the MATCH_SERVICE address or the local default, whereas Unity's
        /// NetworkMatch defaults to its hosted matchmaker.
        /// </summary>
        public Uri baseUri = new Uri("http://" + DefaultHost + ":" + DefaultPort);

        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
            => Request("ListMatchRequest", new { pageNum = startPageNumber, pageSize = resultPageSize, nameFilter = matchNameFilter, filterOutPrivateMatches = filterOutPrivateMatchesFromResults, eloScore = eloScoreTarget, domain = requestDomain },
                (ok, info, r) => callback?.Invoke(ok, info, ok ? Snapshots(r) : null));

        /// <summary>
        /// publicClientAddress and privateClientAddress are not sent, here and in JoinMatch,
        /// whereas Unity's matchmaker requests carry both.
        /// </summary>
        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
            => Request("CreateMatchRequest", new { name = matchName, size = matchSize, advertise = matchAdvertise, password = matchPassword, eloScore = eloScoreForMatch, domain = requestDomain },
                (ok, info, r) => callback?.Invoke(ok, info, ok ? Info(r) : null));

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
            => Request("JoinMatchRequest", new { networkId = (ulong)netId, password = matchPassword, eloScore = eloScoreForClient, domain = requestDomain },
                (ok, info, r) => callback?.Invoke(ok, info, ok ? Info(r) : null));

        public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
            => Request("SetMatchAttributesRequest", new { networkId = (ulong)networkId, isListed, domain = requestDomain }, (ok, info, r) => callback?.Invoke(ok, info));

        // The host leaving ends the match, anyone else frees a place (NetworkManager on stop; waits a moment for the answer).
        internal void DropConnection(MatchInfo info)
        {
            // Unlike Unity's public DropConnection, which returns a coroutine and reports through
            // a callback, this blocks the caller for up to one second and discards any answer or
            // error.
            try { Send("DropConnectionRequest", new { networkId = (ulong)info.networkId, nodeId = (ushort)info.nodeId, domain = info.domain }).Wait(1000); }
            catch (Exception) { }
        }

        async Task<JsonElement> Send(string request, object body)
        {
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = (await s_Http.PostAsync(new Uri(baseUri, "/json/reply/" + request), content)).EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        Coroutine Request(string request, object body, Action<bool, string, JsonElement> respond) => StartCoroutine(Reply(Send(request, body), respond));
        static IEnumerator Reply(Task<JsonElement> task, Action<bool, string, JsonElement> respond)
        {
            do yield return null; while (!task.IsCompleted);
            if (!task.IsCompletedSuccessfully) { respond(false, task.Exception?.GetBaseException().Message ?? "Request timed out", default); yield break; }
            var r = task.Result;
            respond(r.GetProperty("success").GetBoolean(), r.GetProperty("extendedInfo").GetString(), r);
        }

        static MatchInfo Info(JsonElement r) => new MatchInfo
        {
            address = r.GetProperty("address").GetString(), port = r.GetProperty("port").GetInt32(), domain = r.GetProperty("domain").GetInt32(),
            networkId = (NetworkID)r.GetProperty("networkId").GetUInt64(), nodeId = (NodeID)r.GetProperty("nodeId").GetUInt16(), usingRelay = true
        };

        static List<MatchInfoSnapshot> Snapshots(JsonElement r)
        {
            var list = new List<MatchInfoSnapshot>();
            foreach (var m in r.GetProperty("matches").EnumerateArray())
                list.Add(new MatchInfoSnapshot
                {
                    networkId = (NetworkID)m.GetProperty("networkId").GetUInt64(), hostNodeId = (NodeID)m.GetProperty("hostNodeId").GetUInt16(), name = m.GetProperty("name").GetString(),
                    maxSize = m.GetProperty("maxSize").GetInt32(), currentSize = m.GetProperty("currentSize").GetInt32(), isPrivate = m.GetProperty("isPrivate").GetBoolean()
                });
            return list;
        }
    }
}
