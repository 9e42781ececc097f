// Stand-in for UnityEngine.Physics (Unity is not here): plain physics. Simulate (called by the engine loop after
// each fixed step's FixedUpdate calls) integrates the rigid bodies, pushes overlapping solid colliders apart and sends
// trigger and collision messages; queries are ray / sphere casts against collider bounds (AABBs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static HashSet<(Collider, Collider)> s_pairs = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);

        // Nearest enabled non-trigger collider whose bounds (grown by the radius) the ray enters within maxDistance;
        // shapes that already contain the origin are not hit, as in Unity.
        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            Ray ray = new Ray(origin, direction);
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds, grown = b;
                grown.extents += Vector3.one * radius;
                if (!grown.IntersectRay(ray, out float t) || t < 0f || t > best) continue;
                Vector3 center = ray.origin + ray.direction * t;
                Vector3 point = Vector3.Min(Vector3.Max(center, b.min), b.max);
                Vector3 normal = radius > 0f ? (center - point).normalized : Vector3.zero;
                if (normal == Vector3.zero) normal = FaceNormal(grown, center);
                best = t;
                found = true;
                hitInfo = new RaycastHit { point = point, normal = normal, distance = t, collider = c };
            }
            return found;
        }

        static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            Vector3 d = p - b.center, e = b.extents;
            float ax = e.x > 0f ? Math.Abs(d.x) / e.x : 0f, ay = e.y > 0f ? Math.Abs(d.y) / e.y : 0f, az = e.z > 0f ? Math.Abs(d.z) / e.z : 0f;
            if (ax >= ay && ax >= az) return new Vector3(Math.Sign(d.x), 0f, 0f);
            return ay >= az ? new Vector3(0f, Math.Sign(d.y), 0f) : new Vector3(0f, 0f, Math.Sign(d.z));
        }

        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(step, gravity);
            UpdatePairs();
        }

        // A pair reports when one side has a Rigidbody and they are not on the same body: trigger messages when one side
        // is a trigger; else, when a side's body is not kinematic, the bodies are pushed apart and their approach stopped,
        // and both sides hear the collision.
        static void UpdatePairs()
        {
            Collider[] all = Object.FindObjectsOfType<Collider>();
            var live = new List<(Collider c, Bounds b, Rigidbody rb)>();
            foreach (Collider c in all) if (c.enabled) live.Add((c, c.bounds, c.attachedRigidbody));
            var now = new HashSet<(Collider, Collider)>();
            var alive = new HashSet<Collider>();
            foreach (var e in live) alive.Add(e.c);
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    if ((object)a.rb == null && (object)b.rb == null) continue;
                    if ((object)a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!trigger && Dynamic(a.rb) + Dynamic(b.rb) == 0f) continue;
                    if (!a.b.Intersects(b.b)) continue;
                    if (!trigger) // an earlier pair may have moved the body
                    {
                        (a.b, b.b) = (a.c.bounds, b.c.bounds);
                        if (!a.b.Intersects(b.b)) continue;
                    }
                    var key = (a.c, b.c);
                    now.Add(key);
                    bool was = s_pairs.Contains(key) || s_pairs.Contains((b.c, a.c));
                    if (trigger) Send(was ? "OnTriggerStay" : "OnTriggerEnter", a.c, b.c);
                    else Collide(was ? "OnCollisionStay" : "OnCollisionEnter", a, b);
                }
            foreach (var old in s_pairs)
            {
                if (now.Contains(old) || now.Contains((old.Item2, old.Item1))) continue;
                if (!alive.Contains(old.Item1) || !alive.Contains(old.Item2)) continue;
                if (old.Item1.isTrigger || old.Item2.isTrigger) Send("OnTriggerExit", old.Item1, old.Item2);
                else
                {
                    SendTo("OnCollisionExit", old.Item1, new Collision(null, Vector3.zero));
                    SendTo("OnCollisionExit", old.Item2, new Collision(null, Vector3.zero));
                }
            }
            s_pairs = now;
        }

        static float Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic ? 1f / Math.Max(rb.mass, 1e-7f) : 0f;

        // The contact normal is the axis of least overlap, from b toward a; the impulse is what stops the approach.
        static void Collide(string message, (Collider c, Bounds b, Rigidbody rb) a, (Collider c, Bounds b, Rigidbody rb) b)
        {
            Vector3 lo = Vector3.Max(a.b.min, b.b.min), hi = Vector3.Min(a.b.max, b.b.max), overlap = hi - lo, away = a.b.center - b.b.center;
            Vector3 normal = overlap.y <= overlap.x && overlap.y <= overlap.z ? new Vector3(0f, Mathf.Sign(away.y), 0f)
                : overlap.x <= overlap.z ? new Vector3(Mathf.Sign(away.x), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(away.z));
            float depth = Math.Min(overlap.x, Math.Min(overlap.y, overlap.z)), ia = Dynamic(a.rb), ib = Dynamic(b.rb);
            Vector3 closing = (a.rb != null ? a.rb.velocity : Vector3.zero) - (b.rb != null ? b.rb.velocity : Vector3.zero);
            Vector3 impulse = normal * (Math.Max(0f, -Vector3.Dot(closing, normal)) / (ia + ib));
            if (ia > 0f) { a.rb.velocity += impulse * ia; a.rb.transform.position += normal * (depth * ia / (ia + ib)); }
            if (ib > 0f) { b.rb.velocity -= impulse * ib; b.rb.transform.position -= normal * (depth * ib / (ia + ib)); }
            Vector3 point = (lo + hi) * 0.5f;
            SendTo(message, a.c, new Collision(new[] { new ContactPoint(point, normal, a.c, b.c) }, impulse));
            SendTo(message, b.c, new Collision(new[] { new ContactPoint(point, -normal, b.c, a.c) }, -impulse));
        }

        // Each side hears about the other, on its own object and on its Rigidbody's object when that differs.
        static void Send(string message, Collider a, Collider b)
        {
            SendTo(message, a, b);
            SendTo(message, b, a);
        }

        static void SendTo(string message, Collider self, object data)
        {
            if (self == null || data is Collider other && other == null) return;
            GameObject go = self.gameObject;
            go.SendMessage(message, data, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && self != null && !(data is Collider gone && gone == null) && rb.gameObject != go) rb.gameObject.SendMessage(message, data, SendMessageOptions.DontRequireReceiver);
        }
    }
}
