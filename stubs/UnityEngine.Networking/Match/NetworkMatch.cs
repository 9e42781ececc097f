// Stand-in for UnityEngine.Networking.Match (Unity is not here): NetworkMatch, MatchInfo, MatchInfoSnapshot and
// the response delegates. The matches are kept in this process (MatchStore); each call takes effect at once, as
// Unity's request leaves at once, and its callback comes on the next frame from a coroutine on the NetworkMatch.
using System;
using System.Collections;
using System.Collections.Generic;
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
        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            var list = MatchStore.List(startPageNumber, resultPageSize, matchNameFilter, filterOutPrivateMatchesFromResults, requestDomain);
            return Reply(() => callback?.Invoke(true, "", list));
        }

        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var info = MatchStore.Create(matchName, matchSize, matchAdvertise, matchPassword, requestDomain, out string error);
            return Reply(() => callback?.Invoke(info != null, error, info));
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var info = MatchStore.Join(netId, matchPassword, requestDomain, out string error);
            return Reply(() => callback?.Invoke(info != null, error, info));
        }

        public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
        {
            string error = MatchStore.SetListed(networkId, isListed, requestDomain);
            return Reply(() => callback?.Invoke(error == "", error));
        }

        Coroutine Reply(Action respond) => StartCoroutine(NextFrame(respond));
        static IEnumerator NextFrame(Action respond)
        {
            yield return null;
            respond();
        }
    }

    // Stand-in only: the matchmaker's matches, kept in this process (a later step moves them to a service).
    // A host gets a port of its own (9000 + match number) to listen on; joining gives that address and port.
    static class MatchStore
    {
        class Entry
        {
            public MatchInfoSnapshot Snapshot;
            public bool Listed;
            public string Password;
            public int Domain, Port;
            public readonly List<NodeID> Nodes = new List<NodeID>();
        }

        static readonly List<Entry> s_Matches = new List<Entry>();
        static ulong s_NextId = 1;
        static ushort s_NextNode = 1;

        static Entry Find(NetworkID id, int domain) => s_Matches.Find(m => m.Snapshot.networkId == id && m.Domain == domain);
        static MatchInfo Info(Entry m, NodeID node) => new MatchInfo { address = "127.0.0.1", port = m.Port, domain = m.Domain, networkId = m.Snapshot.networkId, nodeId = node, usingRelay = true };

        internal static MatchInfo Create(string name, uint size, bool advertise, string password, int domain, out string error)
        {
            error = "";
            if (string.IsNullOrEmpty(name) || size < 2) { error = "Invalid match name or size"; return null; }
            var node = (NodeID)s_NextNode++;
            var m = new Entry { Listed = advertise, Password = password ?? "", Domain = domain, Port = 9000 + (int)(s_NextId % 1000) };
            m.Snapshot = new MatchInfoSnapshot { networkId = (NetworkID)s_NextId++, hostNodeId = node, name = name, maxSize = (int)size, currentSize = 1, isPrivate = !string.IsNullOrEmpty(password) };
            m.Nodes.Add(node);
            s_Matches.Add(m);
            return Info(m, node);
        }

        internal static List<MatchInfoSnapshot> List(int page, int pageSize, string nameFilter, bool noPrivate, int domain)
        {
            var found = s_Matches.FindAll(m => m.Listed && m.Domain == domain && (!noPrivate || !m.Snapshot.isPrivate)
                && (string.IsNullOrEmpty(nameFilter) || m.Snapshot.name.Contains(nameFilter)));
            var result = new List<MatchInfoSnapshot>();
            for (int i = Math.Max(0, page) * pageSize; i < found.Count && result.Count < pageSize; i++)
            {
                var s = found[i].Snapshot;
                result.Add(new MatchInfoSnapshot { networkId = s.networkId, hostNodeId = s.hostNodeId, name = s.name, maxSize = s.maxSize, currentSize = s.currentSize, isPrivate = s.isPrivate });
            }
            return result;
        }

        internal static MatchInfo Join(NetworkID id, string password, int domain, out string error)
        {
            var m = Find(id, domain);
            error = m == null ? "Match not found" : m.Password != (password ?? "") ? "Wrong password" : m.Snapshot.currentSize >= m.Snapshot.maxSize ? "Match is full" : "";
            if (error != "") return null;
            var node = (NodeID)s_NextNode++;
            m.Nodes.Add(node);
            m.Snapshot.currentSize++;
            return Info(m, node);
        }

        internal static string SetListed(NetworkID id, bool listed, int domain)
        {
            var m = Find(id, domain);
            if (m == null) return "Match not found";
            m.Listed = listed;
            return "";
        }

        // The host leaving ends the match; anyone else frees a place.
        internal static void Drop(MatchInfo info)
        {
            var m = Find(info.networkId, info.domain);
            if (m == null || !m.Nodes.Remove(info.nodeId)) return;
            if (info.nodeId == m.Snapshot.hostNodeId) s_Matches.Remove(m);
            else m.Snapshot.currentSize--;
        }
    }
}
