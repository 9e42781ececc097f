// Stand-in for the FMOD Studio API (1.x names; FMOD is not here, no audio is played): event instances keep their
// parameters, 3D attributes and playback state (PLAYING from start() until stop()), buses keep their volume.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public struct CPU_USAGE { public float dspusage, streamusage, geometryusage, updateusage, studiousage; }

    public struct EventInstance
    {
        internal Data m_data;
        internal class Data
        {
            public string Path;
            public bool Playing, Released, Destroyed;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
            public ATTRIBUTES_3D Attributes;
            public UnityEngine.Transform AttachedTransform;
            public UnityEngine.Rigidbody AttachedRigidbody;
        }
        internal static EventInstance Create(string path) { return new EventInstance { m_data = new Data { Path = path } }; }
        internal bool Live { get { return m_data != null && !m_data.Destroyed; } }
        RESULT Result { get { return Live ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; } }

        public RESULT start() { if (Live) m_data.Playing = true; return Result; }
        public RESULT stop(STOP_MODE mode)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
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
    }

    // A handle onto one named parameter of an event instance: it reads and writes the instance's value.
    public struct ParameterInstance
    {
        internal EventInstance.Data m_event;
        internal string m_name;
        bool Live { get { return m_event != null && !m_event.Destroyed; } }

        public RESULT setValue(float value)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            m_event.Parameters[m_name] = value;
            return RESULT.OK;
        }
        public RESULT getValue(out float value)
        {
            value = 0f;
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            m_event.Parameters.TryGetValue(m_name, out value);
            return RESULT.OK;
        }
    }

    // Event-to-bus routing lives in the FMOD Studio banks, which are not here: stopAllEvents has nothing to stop.
    public struct Bus
    {
        internal Data m_data;
        internal class Data { public string Path; public float Volume = 1f; public readonly ChannelGroup Group = ChannelGroup.Create(); }

        public RESULT setVolume(float volume) { if (m_data == null) return RESULT.ERR_INVALID_HANDLE; m_data.Volume = volume; return RESULT.OK; }
        public RESULT stopAllEvents(STOP_MODE mode) { return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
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
        }
        internal static System Create() { return new System { m_data = new Data() }; }
        internal Bus GetBus(string path)
        {
            Bus.Data bus;
            if (!m_data.Buses.TryGetValue(path, out bus)) m_data.Buses[path] = bus = new Bus.Data { Path = path };
            return new Bus { m_data = bus };
        }

        // Nothing is mixed or computed here, so the CPU usage is zero.
        public RESULT getCPUUsage(out CPU_USAGE usage) { usage = new CPU_USAGE(); return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }
}
