// Stand-in for the FMOD low-level API's enums and structs (1.x names; FMOD is not here, no audio is played).
namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_INVALID_PARAM }
    public enum SPEAKERMODE { DEFAULT, RAW, MONO, STEREO }

    [global::System.Flags]
    public enum INITFLAGS : uint { NORMAL = 0, PROFILE_ENABLE = 0x10000, VOL0_BECOMES_VIRTUAL = 0x20000 }

    public struct VECTOR { public float x, y, z; }

    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

    public struct REVERB_PROPERTIES
    {
        public float DecayTime, EarlyDelay, LateDelay, HFReference, HFDecayRatio, Diffusion, Density;
        public float LowShelfFrequency, LowShelfGain, HighCut, EarlyLateMix, WetLevel;
    }

    public struct ADVANCEDSETTINGS { public float vol0virtualvol; }

    public struct DSP_METERING_INFO
    {
        public float[] peaklevel;
        public float[] rmslevel;
        public short numchannels;
    }
}
