// Unity's contact reports, which the plain physics lacks, for a vehicle: each fixed step the vehicle hears
// OnCollisionEnter/Stay for every non-trigger collider of the scene or another body that its own colliders overlap
// (then OnCollisionExit), with the impulse that stops the approach: mass times closing speed along the contact normal.
using System.Collections.Generic;
using UnityEngine;

public class Contacts : MonoBehaviour
{
    HashSet<Collider> m_touching = new HashSet<Collider>();

    void FixedUpdate()
    {
        var body = GetComponent<Rigidbody>();
        var (now, own) = (new HashSet<Collider>(), GetComponentsInChildren<Collider>());
        foreach (var other in FindObjectsOfType<Collider>())
        {
            if (other.isTrigger || !other.enabled || other.attachedRigidbody == body) continue;
            foreach (var mine in own)
            {
                Bounds a = mine.bounds, b = other.bounds;
                if (mine.isTrigger || !a.Intersects(b)) continue;
                Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max), overlap = hi - lo, away = a.center - b.center;
                Vector3 normal = overlap.y <= overlap.x && overlap.y <= overlap.z ? new Vector3(0f, Mathf.Sign(away.y), 0f)
                    : overlap.x <= overlap.z ? new Vector3(Mathf.Sign(away.x), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(away.z));
                Vector3 closing = body.velocity - (other.attachedRigidbody ? other.attachedRigidbody.velocity : Vector3.zero);
                Vector3 impulse = normal * (body.mass * System.Math.Max(0f, -Vector3.Dot(closing, normal)));
                gameObject.SendMessage(m_touching.Contains(other) ? "OnCollisionStay" : "OnCollisionEnter", new Collision(new[] { new ContactPoint((lo + hi) * 0.5f, normal, mine, other) }, impulse), SendMessageOptions.DontRequireReceiver);
                now.Add(other);
                break;
            }
        }
        foreach (var gone in m_touching)
            if (!now.Contains(gone)) gameObject.SendMessage("OnCollisionExit", new Collision(null, Vector3.zero), SendMessageOptions.DontRequireReceiver);
        m_touching = now;
    }
}
