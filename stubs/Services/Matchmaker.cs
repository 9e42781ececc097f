// Stands in for Unity's matchmaker (the requests of UNet's NetworkMatch, JSON over HTTP), matches kept in memory.
// A host gets a free port of this machine to listen on; joining hands that address and port to the joiner.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

namespace Services
{
    public record CreateMatchRequest(string name, uint size, bool advertise, string password, int domain);
    public record ListMatchRequest(int pageNum, int pageSize, string nameFilter, bool filterOutPrivateMatches, int domain);
    public record JoinMatchRequest(ulong networkId, string password, int domain);
    public record SetMatchAttributesRequest(ulong networkId, bool isListed, int domain);
    public record DropConnectionRequest(ulong networkId, ushort nodeId, int domain);

    static class Matchmaker
    {
        class Match
        {
            public ulong networkId;
            public ushort hostNodeId;
            public string name, password;
            public int maxSize, currentSize, domain, port;
            public bool listed;
            public readonly List<ushort> nodes = new List<ushort>();
        }

        static readonly List<Match> s_Matches = new List<Match>();
        static ulong s_NextId = 1;
        static ushort s_NextNode = 1;

        public static void Map(WebApplication app)
        {
            app.MapPost("/json/reply/CreateMatchRequest", (CreateMatchRequest r) => Locked(() => Create(r)));
            app.MapPost("/json/reply/ListMatchRequest", (ListMatchRequest r) => Locked(() => List(r)));
            app.MapPost("/json/reply/JoinMatchRequest", (JoinMatchRequest r) => Locked(() => Join(r)));
            app.MapPost("/json/reply/SetMatchAttributesRequest", (SetMatchAttributesRequest r) => Locked(() =>
            {
                var m = Find(r.networkId, r.domain);
                if (m == null) return Fail("Match not found");
                m.listed = r.isListed;
                return new { success = true, extendedInfo = "" };
            }));
            app.MapPost("/json/reply/DropConnectionRequest", (DropConnectionRequest r) => Locked(() =>
            {
                var m = Find(r.networkId, r.domain);
                if (m == null || !m.nodes.Remove(r.nodeId)) return Fail("Match or node not found");
                if (r.nodeId == m.hostNodeId) s_Matches.Remove(m); else m.currentSize--;
                return new { success = true, extendedInfo = "" };
            }));
        }

        static object Locked(System.Func<object> handle) { lock (s_Matches) return handle(); }
        static object Fail(string error) => new { success = false, extendedInfo = error };
        static Match Find(ulong id, int domain) => s_Matches.Find(m => m.networkId == id && m.domain == domain);
        static object Info(Match m, ushort node) => new { success = true, extendedInfo = "", address = "127.0.0.1", m.port, m.domain, m.networkId, nodeId = node };

        static object Create(CreateMatchRequest r)
        {
            if (string.IsNullOrEmpty(r.name) || r.size < 2) return Fail("Invalid match name or size");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var m = new Match { networkId = s_NextId++, hostNodeId = s_NextNode++, name = r.name, password = r.password ?? "", maxSize = (int)r.size, currentSize = 1, domain = r.domain, listed = r.advertise, port = ((IPEndPoint)free.LocalEndpoint).Port };
            free.Stop();
            m.nodes.Add(m.hostNodeId);
            s_Matches.Add(m);
            return Info(m, m.hostNodeId);
        }

        static object List(ListMatchRequest r)
        {
            var found = s_Matches.Where(m => m.listed && m.domain == r.domain && (!r.filterOutPrivateMatches || m.password == "")
                && (string.IsNullOrEmpty(r.nameFilter) || m.name.Contains(r.nameFilter)));
            var page = found.Skip(System.Math.Max(0, r.pageNum) * r.pageSize).Take(r.pageSize)
                .Select(m => new { m.networkId, m.hostNodeId, m.name, m.maxSize, m.currentSize, isPrivate = m.password != "" });
            return new { success = true, extendedInfo = "", matches = page.ToList() };
        }

        static object Join(JoinMatchRequest r)
        {
            var m = Find(r.networkId, r.domain);
            string error = m == null ? "Match not found" : m.password != (r.password ?? "") ? "Wrong password" : m.currentSize >= m.maxSize ? "Match is full" : null;
            if (error != null) return Fail(error);
            var node = s_NextNode++;
            m.nodes.Add(node);
            m.currentSize++;
            return Info(m, node);
        }
    }
}
