// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity is not here): keys evaluated linearly, clamped at the ends.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// This is a plain field holding the caller's array, so editing an element changes the
        /// curve, while Unity's keys getter returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            float[] t = new float[keys.Length];
            for (int i = 0; i < keys.Length; i++) t[i] = keys[i].time;
            Gradient.Lerp(t, time, out int a, out int b, out float f);
            return keys[a].value + (keys[b].value - keys[a].value) * f;
        }
    }
}
