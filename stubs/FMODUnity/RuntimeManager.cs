// Stand-in for the FMOD Unity integration's RuntimeManager and RuntimeUtils (FMOD is not here, no audio is played):
// one Studio system made on first use; instances are created, attached and started as handles that keep their state.
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        internal static FMOD.Studio.System s_studioSystem;

        public static FMOD.Studio.System StudioSystem
        {
            get { if (s_studioSystem.m_data == null) s_studioSystem = FMOD.Studio.System.Create(); return s_studioSystem; }
        }
        public static FMOD.System LowlevelSystem { get { return StudioSystem.m_data.LowLevel; } }

        /// <summary>
        /// Any path gives a description here, made on first use; the integration throws
        /// EventNotFoundException for a path that no loaded bank holds.
        /// </summary>
        public static EventDescription GetEventDescription(string path) { return StudioSystem.GetEvent(path); }
        public static EventInstance CreateInstance(string path)
        {
            EventInstance instance;
            GetEventDescription(path).createInstance(out instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = new Vector3())
        {
            var instance = CreateInstance(path);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            var instance = CreateInstance(path);
            AttachInstanceToGameObject(instance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            if (!instance.Live) return;
            instance.m_data.AttachedTransform = transform;
            instance.m_data.AttachedRigidbody = rigidBody;
            var attributes = RuntimeUtils.To3DAttributes(transform);
            if (rigidBody != null) attributes.velocity = RuntimeUtils.ToFMODVector(rigidBody.velocity);
            instance.set3DAttributes(attributes);
        }

        /// <summary>
        /// Any path gives a bus here, made on first use, whereas FMOD fails for a bus that no
        /// loaded bank defines.
        /// </summary>
        public static Bus GetBus(string path) { return StudioSystem.GetBus(path); }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) { return new VECTOR { x = vec.x, y = vec.y, z = vec.z }; }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D { position = pos.ToFMODVector(), forward = Vector3.forward.ToFMODVector(), up = Vector3.up.ToFMODVector() };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            return new ATTRIBUTES_3D { position = transform.position.ToFMODVector(), forward = transform.forward.ToFMODVector(), up = transform.up.ToFMODVector() };
        }
    }
}
