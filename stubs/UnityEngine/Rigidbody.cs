// Stand-in for UnityEngine.Rigidbody and ForceMode (Unity is not here): a plain rigid body that Physics.Simulate
// integrates each fixed step (gravity, accumulated forces and torques, drag, velocity into the transform).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Fixed here, so the cap at 324 can't be changed, unlike Unity's settable
        /// maxAngularVelocity.
        /// </summary>
        const float kMaxAngularVelocity = 7f;     // Unity's default maxAngularVelocity (rad/s)

        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;            // world space, rad/s
        /// <summary>
        /// Stays at the transform's origin unless set, whereas Unity computes it from the attached
        /// colliders by default.
        /// </summary>
        public Vector3 centerOfMass;               // local space, from the transform's origin

        [NonSerialized] Vector3 m_accel, m_deltaV, m_angAccelTorque, m_angImpulseTorque;
        [NonSerialized] bool m_hasMovePosition, m_hasMoveRotation;
        [NonSerialized] Vector3 m_movePosition;
        [NonSerialized] Quaternion m_moveRotation;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_accel += force / SafeMass; break;
                case ForceMode.Acceleration: m_accel += force; break;
                case ForceMode.Impulse: m_deltaV += force / SafeMass; break;
                case ForceMode.VelocityChange: m_deltaV += force; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 torque = Vector3.Cross(position - worldCenterOfMass, force);
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) m_angAccelTorque += mode == ForceMode.Force ? torque : torque * SafeMass;
            else m_angImpulseTorque += mode == ForceMode.Impulse ? torque : torque * SafeMass;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        public void MovePosition(Vector3 position) { m_movePosition = position; m_hasMovePosition = true; }
        public void MoveRotation(Quaternion rot) { m_moveRotation = rot; m_hasMoveRotation = true; }

        float SafeMass => mass > 1e-7f ? mass : 1e-7f;

        // Box inertia (local axes) from the bounds of the body's colliders, or a unit box without any.
        Vector3 LocalInertia()
        {
            Vector3 s = Vector3.one;
            bool any = false;
            Bounds b = default;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.isTrigger || c.attachedRigidbody != this) continue;
                if (!any) { b = c.bounds; any = true; } else b.Encapsulate(c.bounds);
            }
            if (any) s = Vector3.Max(b.size, new Vector3(0.01f, 0.01f, 0.01f));
            // Unity takes the inertia tensor from each collider's shape and lets it be set; here
            // it is always a solid box the size of the colliders' combined world bounds, for
            // example mass 12 and size (1,2,3) giving (13, 10, 5).
            float k = SafeMass / 12f;
            return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
        }

        internal void Step(float dt, Vector3 gravity)
        {
            if (m_hasMovePosition) { transform.position = m_movePosition; m_hasMovePosition = false; }
            if (m_hasMoveRotation) { transform.rotation = m_moveRotation; m_hasMoveRotation = false; }
            if (!isKinematic)
            {
                velocity += (m_accel + (useGravity ? gravity : Vector3.zero)) * dt + m_deltaV;
                velocity *= 1f / (1f + dt * Math.Max(0f, drag));

                Vector3 torque = m_angAccelTorque * dt + m_angImpulseTorque;
                if (torque.sqrMagnitude > 0f)
                {
                    Quaternion rot = transform.rotation;
                    Vector3 local = Quaternion.Inverse(rot) * torque, inertia = LocalInertia();
                    angularVelocity += rot * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
                }
                angularVelocity *= 1f / (1f + dt * Math.Max(0f, angularDrag));
                if (angularVelocity.magnitude > kMaxAngularVelocity) angularVelocity = angularVelocity.normalized * kMaxAngularVelocity;

                Vector3 com = worldCenterOfMass + velocity * dt;
                float angle = angularVelocity.magnitude * dt;
                Quaternion newRot = angle > 0f ? Quaternion.AngleAxis(angle * Mathf.Rad2Deg, angularVelocity) * transform.rotation : transform.rotation;
                transform.rotation = newRot;
                transform.position = com - newRot * centerOfMass;
            }
            m_accel = m_deltaV = m_angAccelTorque = m_angImpulseTorque = Vector3.zero;
        }
    }
}
