// Stand-in for the FMOD low-level System, Reverb3D, ChannelGroup and DSP handles (FMOD is not here, no audio is played):
// each handle points at a state object that keeps what is set; calls on a live handle answer RESULT.OK.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public struct System
    {
        const uint k_StandInVersion = 0x00011007; // the FMOD version this stand-in mirrors: 1.10.07
        internal Data m_data;
        internal class Data
        {
            public readonly Dictionary<int, REVERB_PROPERTIES> Reverbs = new Dictionary<int, REVERB_PROPERTIES>();
            public ADVANCEDSETTINGS Advanced;
            public uint DspBufferLength;
            public int DspBufferCount, SoftwareChannels, SampleRate, RawSpeakers, MaxChannels;
            public SPEAKERMODE SpeakerMode = SPEAKERMODE.STEREO;
            public INITFLAGS Flags;
        }
        internal static System Create() { return new System { m_data = new Data() }; }
        RESULT Result { get { return m_data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; } }

        public RESULT createReverb3D(out Reverb3D reverb)
        {
            reverb = m_data == null ? default(Reverb3D) : new Reverb3D { m_data = new Reverb3D.Data() };
            return Result;
        }
        public RESULT setReverbProperties(int instance, ref REVERB_PROPERTIES prop) { if (m_data != null) m_data.Reverbs[instance] = prop; return Result; }
        /// <summary>
        /// This stub reports a fixed number, where FMOD returns the version of the library actually
        /// loaded.
        /// </summary>
        public RESULT getVersion(out uint version) { version = k_StandInVersion; return Result; }
        public RESULT setAdvancedSettings(ref ADVANCEDSETTINGS settings) { if (m_data != null) m_data.Advanced = settings; return Result; }
        /// <summary>
        /// This stub accepts these settings at any time, like the two setSoftware calls below; FMOD
        /// refuses them with ERR_INITIALIZED once init has run.
        /// </summary>
        public RESULT setDSPBufferSize(uint bufferlength, int numbuffers)
        {
            if (m_data != null) { m_data.DspBufferLength = bufferlength; m_data.DspBufferCount = numbuffers; }
            return Result;
        }
        public RESULT setSoftwareChannels(int numsoftwarechannels) { if (m_data != null) m_data.SoftwareChannels = numsoftwarechannels; return Result; }
        public RESULT setSoftwareFormat(int samplerate, SPEAKERMODE speakermode, int numrawspeakers)
        {
            if (m_data != null) { m_data.SampleRate = samplerate; m_data.SpeakerMode = speakermode; m_data.RawSpeakers = numrawspeakers; }
            return Result;
        }
        /// <summary>
        /// Here init only records maxchannels and flags; no mixer or output is started.
        /// </summary>
        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata)
        {
            if (m_data != null) { m_data.MaxChannels = maxchannels; m_data.Flags = flags; }
            return Result;
        }
    }

    public struct Reverb3D
    {
        internal Data m_data;
        internal class Data { public VECTOR Position; public float MinDistance, MaxDistance; }

        public RESULT set3DAttributes(ref VECTOR position, float mindistance, float maxdistance)
        {
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            m_data.Position = position; m_data.MinDistance = mindistance; m_data.MaxDistance = maxdistance;
            return RESULT.OK;
        }
        public RESULT release() { if (m_data == null) return RESULT.ERR_INVALID_HANDLE; m_data = null; return RESULT.OK; }
    }

    // DSP indices follow FMOD's CHANNELCONTROL_DSP_INDEX: -1 head, -2 fader, -3 tail.
    public struct ChannelGroup
    {
        internal Data m_data;
        internal class Data
        {
            public readonly DSP Fader = DSP.Create();
            public readonly List<DSP> Dsps = new List<DSP>();
            public Data() { Dsps.Add(Fader); }
            public readonly Dictionary<int, float> ReverbWet = new Dictionary<int, float>();
            public int Slot(int index, bool adding)
            {
                if (index == -1) return 0;
                if (index == -3) return adding ? Dsps.Count : Dsps.Count - 1;
                return index == -2 ? Dsps.IndexOf(Fader) : index;
            }
        }
        internal static ChannelGroup Create() { return new ChannelGroup { m_data = new Data() }; }

        public RESULT addDSP(int index, DSP dsp)
        {
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            int slot = m_data.Slot(index, true);
            if (dsp.m_data == null || slot < 0 || slot > m_data.Dsps.Count) return RESULT.ERR_INVALID_PARAM;
            m_data.Dsps.Insert(slot, dsp);
            return RESULT.OK;
        }
        public RESULT getDSP(int index, out DSP dsp)
        {
            dsp = default(DSP);
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            int slot = m_data.Slot(index, false);
            if (slot < 0 || slot >= m_data.Dsps.Count) return RESULT.ERR_INVALID_PARAM;
            dsp = m_data.Dsps[slot];
            return RESULT.OK;
        }
        public RESULT setReverbProperties(int instance, float wet) { if (m_data == null) return RESULT.ERR_INVALID_HANDLE; m_data.ReverbWet[instance] = wet; return RESULT.OK; }
        public RESULT getReverbProperties(int instance, out float wet)
        {
            wet = 0f;
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            m_data.ReverbWet.TryGetValue(instance, out wet);
            return RESULT.OK;
        }
    }

    // Metering reads the levels of what plays through this DSP: nothing is played here, so the levels are silence.
    public struct DSP
    {
        const int k_MaxChannels = 32, k_MeteredChannels = 2;
        internal Data m_data;
        internal class Data { public bool MeterInput, MeterOutput, Active; }
        internal static DSP Create() { return new DSP { m_data = new Data() }; }

        public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
        {
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            m_data.MeterInput = inputEnabled; m_data.MeterOutput = outputEnabled;
            return RESULT.OK;
        }
        public RESULT setActive(bool active) { if (m_data == null) return RESULT.ERR_INVALID_HANDLE; m_data.Active = active; return RESULT.OK; }
        public RESULT getMeteringInfo(IntPtr inputInfo, out DSP_METERING_INFO outputInfo)
        {
            outputInfo = new DSP_METERING_INFO { peaklevel = new float[k_MaxChannels], rmslevel = new float[k_MaxChannels] };
            if (m_data == null) return RESULT.ERR_INVALID_HANDLE;
            if (m_data.MeterOutput && m_data.Active) outputInfo.numchannels = k_MeteredChannels;
            return RESULT.OK;
        }
    }
}
