// Stand-in for UnityEngine.Networking.Types (Unity is not here): the matchmaker's match and node ids.
namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }
}
