// Stand-in for UnityEngine.Space (Unity is not here): coordinate space of a query or a rotation.
namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }
}
