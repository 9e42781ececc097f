// Stand-in for UnityEngine.Physics (Unity is not here): plain physics. Simulate (called by the engine loop after
// each fixed step's FixedUpdate calls) integrates the rigid bodies and sends trigger messages; queries are ray /
// sphere casts against collider bounds (AABBs). No contact solver: collision messages come from the host.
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
            UpdateTriggers();
        }

        // A pair reports when one side is a trigger, one side has a Rigidbody and they are not on the same body.
        static void UpdateTriggers()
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
                    if (!a.c.isTrigger && !b.c.isTrigger) continue;
                    if ((object)a.rb == null && (object)b.rb == null) continue;
                    if ((object)a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
                    if (!a.b.Intersects(b.b)) continue;
                    var key = (a.c, b.c);
                    now.Add(key);
                    Send(s_pairs.Contains(key) || s_pairs.Contains((b.c, a.c)) ? "OnTriggerStay" : "OnTriggerEnter", a.c, b.c);
                }
            foreach (var old in s_pairs)
            {
                if (now.Contains(old) || now.Contains((old.Item2, old.Item1))) continue;
                if (alive.Contains(old.Item1) && alive.Contains(old.Item2)) Send("OnTriggerExit", old.Item1, old.Item2);
            }
            s_pairs = now;
        }

        // Each side hears about the other, on its own object and on its Rigidbody's object when that differs.
        static void Send(string message, Collider a, Collider b)
        {
            SendTo(message, a, b);
            SendTo(message, b, a);
        }

        static void SendTo(string message, Collider self, Collider other)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && self != null && other != null && rb.gameObject != go) rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
