// Stand-in for the FMOD Studio API (1.x names; FMOD is not here, no audio is played): event instances (snapshots too)
// keep their path, parameters, 3D attributes (following the object they are attached to) and playback state (PLAYING
// from start() until stop(), both logged); each description lists its live instances; buses keep their volume and stop
// their events.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public struct CPU_USAGE { public float dspusage, streamusage, geometryusage, updateusage; }

    public struct EventInstance
    {
        internal Data m_data;
        internal class Data
        {
            public EventDescription.Data Description;
            public bool Playing, Released;
            bool m_destroyed;
            public bool Destroyed
            {
                get { return m_destroyed; }
                set { m_destroyed = value; if (value) Description.Instances.Remove(this); }
            }
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
            public ATTRIBUTES_3D Attributes;
            public UnityEngine.Transform AttachedTransform;
            public UnityEngine.Rigidbody AttachedRigidbody;
        }
        internal static EventInstance Create(EventDescription.Data description)
        {
            var data = new Data { Description = description };
            description.Instances.Add(data);
            return new EventInstance { m_data = data };
        }
        internal bool Live { get { return m_data != null && !m_data.Destroyed; } }
        RESULT Result { get { return Live ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; } }

        public RESULT start()
        {
            if (Live && !m_data.Playing) UnityEngine.Debug.Log("[FMOD] start " + m_data.Description.Path);
            if (Live) m_data.Playing = true;
            return Result;
        }
        public RESULT stop(STOP_MODE mode)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            if (m_data.Playing) UnityEngine.Debug.Log("[FMOD] stop " + m_data.Description.Path);
            m_data.Playing = false;
            m_data.Destroyed = m_data.Released;
            return RESULT.OK;
        }
        // A released instance lives on until it stops, as in FMOD.
        public RESULT release()
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            m_data.Released = true;
            m_data.Destroyed = !m_data.Playing;
            return RESULT.OK;
        }
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = Live && m_data.Playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return Result;
        }
        public RESULT setParameterValue(string name, float value) { if (Live) m_data.Parameters[name] = value; return Result; }
        public RESULT getParameterValue(string name, out float value, out float finalvalue)
        {
            value = 0f;
            if (Live) m_data.Parameters.TryGetValue(name, out value);
            finalvalue = value;
            return Result;
        }
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = Live ? new ParameterInstance { m_event = m_data, m_name = name } : default(ParameterInstance);
            return Result;
        }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { if (Live) m_data.Attributes = attributes; return Result; }
        // An attached instance follows its object's transform, as the integration updates it every frame.
        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            if (Live && m_data.AttachedTransform != null) m_data.Attributes = FMODUnity.RuntimeUtils.To3DAttributes(m_data.AttachedTransform);
            attributes = Live ? m_data.Attributes : default(ATTRIBUTES_3D);
            return Result;
        }
    }

    // Every path names an event here (the banks are not): a description is made on first use and lists its live instances.
    public struct EventDescription
    {
        internal Data m_data;
        internal class Data { public string Path; public readonly List<EventInstance.Data> Instances = new List<EventInstance.Data>(); }
        RESULT Result { get { return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; } }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = m_data == null ? default(EventInstance) : EventInstance.Create(m_data);
            return Result;
        }
        public RESULT getInstanceList(out EventInstance[] array)
        {
            array = m_data == null ? new EventInstance[0] : m_data.Instances.ConvertAll(d => new EventInstance { m_data = d }).ToArray();
            return Result;
        }
    }

    // A handle onto one named parameter of an event instance: it reads and writes the instance's value.
    public struct ParameterInstance
    {
        internal EventInstance.Data m_event;
        internal string m_name;
    }

    // Event-to-bus routing lives in the FMOD Studio banks, which are not here: the stand-in routes the music events
    // (event:/Score/...) to bus:/MusicGroupBus and every other event to the master bus "bus:/"; a bus holds the events
    // routed to it or to its sub-buses.
    public struct Bus
    {
        internal Data m_data;
        internal class Data { public System.Data Owner; public string Path; public float Volume = 1f; public readonly ChannelGroup Group = ChannelGroup.Create(); }
        static string RoutedBus(string eventPath) { return eventPath.StartsWith("event:/Score/") ? "bus:/MusicGroupBus" : "bus:/"; }

        public RESULT setVolume(float volume) { if (m_data == null) return RESULT.ERR_INVALID_HANDLE; m_data.Volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = m_data == null ? 0f : m_data.Volume;
            return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            foreach (var description in m_data.Owner.Events.Values)
            {
                string bus = RoutedBus(description.Path);
                if (description.Path.StartsWith("event:/") && (m_data.Path == "bus:/" || bus == m_data.Path || bus.StartsWith(m_data.Path + "/")))
                    foreach (var instance in description.Instances.ToArray()) new EventInstance { m_data = instance }.stop(mode);
            }
            return RESULT.OK;
        }
        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = m_data == null ? default(ChannelGroup) : m_data.Group;
            return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct System
    {
        internal Data m_data;
        internal class Data
        {
            public readonly FMOD.System LowLevel = FMOD.System.Create();
            public readonly Dictionary<string, Bus.Data> Buses = new Dictionary<string, Bus.Data>();
            public readonly Dictionary<string, EventDescription.Data> Events = new Dictionary<string, EventDescription.Data>();
        }
        internal static System Create() { return new System { m_data = new Data() }; }
        internal Bus GetBus(string path)
        {
            Bus.Data bus;
            if (!m_data.Buses.TryGetValue(path, out bus)) m_data.Buses[path] = bus = new Bus.Data { Owner = m_data, Path = path };
            return new Bus { m_data = bus };
        }
        internal EventDescription GetEvent(string path)
        {
            EventDescription.Data description;
            if (!m_data.Events.TryGetValue(path, out description)) m_data.Events[path] = description = new EventDescription.Data { Path = path };
            return new EventDescription { m_data = description };
        }

        // Nothing is mixed or computed here, so the CPU usage is zero.
        public RESULT getCPUUsage(out CPU_USAGE usage) { usage = new CPU_USAGE(); return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }
}
