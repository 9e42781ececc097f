// Stand-in for UnityEngine.Gradient (Unity is not here): colour and alpha keys, evaluated linearly (Unity's Blend mode).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                int n = colorKeys.Length;
                float[] t = new float[n];
                for (int i = 0; i < n; i++) t[i] = colorKeys[i].time;
                Lerp(t, time, out int a, out int b, out float f);
                Color ca = colorKeys[a].color, cb = colorKeys[b].color;
                c = new Color(ca.r + (cb.r - ca.r) * f, ca.g + (cb.g - ca.g) * f, ca.b + (cb.b - ca.b) * f, 1f);
            }
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                int n = alphaKeys.Length;
                float[] t = new float[n];
                for (int i = 0; i < n; i++) t[i] = alphaKeys[i].time;
                Lerp(t, time, out int a, out int b, out float f);
                c.a = alphaKeys[a].alpha + (alphaKeys[b].alpha - alphaKeys[a].alpha) * f;
            }
            return c;
        }

        // Keys a, b around time (keys sorted by time, clamped at the ends) and the fraction between them.
        internal static void Lerp(float[] times, float time, out int a, out int b, out float f)
        {
            int n = times.Length;
            a = b = 0; f = 0f;
            if (time <= times[0]) return;
            if (time >= times[n - 1]) { a = b = n - 1; return; }
            for (int i = 0; i < n - 1; i++)
                if (time <= times[i + 1]) { a = i; b = i + 1; float span = times[b] - times[a]; f = span > 0f ? (time - times[a]) / span : 1f; return; }
        }
    }
}
