// Stand-in for UnityEngine.Collision and ContactPoint (Unity is not here): contact data that the plain Physics builds
// and sends with GameObject.SendMessage("OnCollisionEnter", collision).
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }

        // Stand-in only (the plain Physics makes contacts).
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
        }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; }
        public Vector3 impulse { get; }

        // Stand-in only (the plain Physics makes collisions).
        public Collision(ContactPoint[] contacts, Vector3 impulse)
        {
            this.contacts = contacts ?? new ContactPoint[0]; this.impulse = impulse;
        }
    }
}
