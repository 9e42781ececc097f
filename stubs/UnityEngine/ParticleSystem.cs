// Stand-in for UnityEngine.ParticleSystem (Unity is not here): play state and module settings kept as data; the module
// structs write through to their system as in Unity. No particles are simulated.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;
            public MinMaxCurve(float constant) { m_ConstantMin = 0f; m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_ConstantMin = min; m_ConstantMax = max; }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;
            public MinMaxGradient(Color color) { m_ColorMin = Color.black; m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_ColorMin = min; m_ColorMax = max; }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            /// <summary>
            /// Here the duration can be set at any time. Unity refuses to change it while the
            /// system is playing and logs an error instead.
            /// </summary>
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private bool m_EmissionEnabled = true;
        [NonSerialized] private bool m_Playing;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return m_Playing; } }

        /// <summary>
        /// This only sets the playing flag, so nothing is emitted. Unlike Unity, whose Play also
        /// starts child particle systems by default, no child systems are started.
        /// </summary>
        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
    }
}
