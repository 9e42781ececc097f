// Stand-in for UnityEngine.Camera and GeometryUtility (Unity is not here): camera data with real projection maths
// (OpenGL conventions as Unity: camera looks down -z in camera space) for screen/viewport/world conversions and frustum planes;
// each frame an enabled camera runs its image effects (OnRenderImage) on its frame.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        private float m_aspect = -1f;
        private bool m_customProjection;
        private Matrix4x4 m_projection;

        [NonSerialized] private RenderTexture m_frame;

        public Camera() { }

        // Stand-in only (engine loop, after LateUpdate): each enabled camera's frame goes through its image effects
        // (OnRenderImage of the enabled behaviours beside it) to the screen.
        internal static void RenderAll()
        {
            foreach (Camera cam in FindObjectsOfType<Camera>())
            {
                if (!cam.isActiveAndEnabled) continue;
                if (cam.m_frame == null) cam.m_frame = new RenderTexture();
                foreach (MonoBehaviour mb in cam.gameObject.GetComponents<MonoBehaviour>())
                {
                    var m = mb.isActiveAndEnabled ? mb.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                    // Every image effect gets the same source frame and a null destination, while
                    // Unity chains them in component order and passes each effect's output on as
                    // the next one's source.
                    if (m != null) StandIn.Lifecycle.Guard(() => m.Invoke(mb, new object[] { cam.m_frame, null }));
                }
            }
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>
        /// The whole screen stands in for the camera's pixel area because there is no viewport rect
        /// here, unlike Unity's Camera.rect.
        /// </summary>
        private int PixelWidth { get { return Math.Max(1, Screen.width); } }
        private int PixelHeight { get { return Math.Max(1, Screen.height); } }
        public float aspect { get { return m_aspect > 0f ? m_aspect : (float)PixelWidth / PixelHeight; } set { m_aspect = value; } }

        public Matrix4x4 projectionMatrix
        {
            get { return m_customProjection ? m_projection : M4.ToMatrix(M4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane)); }
            // Once set, the custom matrix stays in use for good, so fieldOfView, aspect and the
            // clip planes stop affecting it; the stub has no ResetProjectionMatrix, unlike Unity.
            set { m_projection = value; m_customProjection = true; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToCamera(position);
            double[] c = M4.Mul(M4.FromMatrix(projectionMatrix), new double[] { v.x, v.y, v.z, 1 });
            double w = Math.Abs(c[3]) < 1e-12 ? 1e-12 : c[3];
            return new Vector3((float)((c[0] / w + 1) * 0.5), (float)((c[1] / w + 1) * 0.5), -v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = WorldToViewportPoint(position);
            return new Vector3(p.x * PixelWidth, p.y * PixelHeight, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 a, b;
            ViewportSegment(position, out a, out b);
            Vector3 d = b - a;
            float t = Math.Abs(d.z) < 1e-12f ? 0f : (-position.z - a.z) / d.z;
            return FromCamera(a + d * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 a, b;
            ViewportSegment(position, out a, out b);
            Vector3 wa = FromCamera(a);
            return new Ray(wa, (FromCamera(b) - wa).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / PixelWidth, position.y / PixelHeight, 0f));
        }

        // camera space: right-handed, looking down -z (the transform's scale is ignored as for Unity's view matrix)
        private Vector3 ToCamera(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(v.x, v.y, -v.z);
        }

        private Vector3 FromCamera(Vector3 v)
        {
            return transform.rotation * new Vector3(v.x, v.y, -v.z) + transform.position;
        }

        // points on the near and far planes (camera space) under a viewport point
        private void ViewportSegment(Vector3 vp, out Vector3 near, out Vector3 far)
        {
            double[] inv = M4.Inverse(M4.FromMatrix(projectionMatrix));
            double x = vp.x * 2 - 1, y = vp.y * 2 - 1;
            near = M4.Project(inv, x, y, -1);
            far = M4.Project(inv, x, y, 1);
        }

        // world to clip matrix (projection * view), row-major
        internal double[] WorldToClip()
        {
            Vector3 r = transform.rotation * Vector3.right, u = transform.rotation * Vector3.up, f = transform.rotation * Vector3.forward, p = transform.position;
            double[] view = {
                r.x, r.y, r.z, -Vector3.Dot(r, p),
                u.x, u.y, u.z, -Vector3.Dot(u, p),
                -f.x, -f.y, -f.z, Vector3.Dot(f, p),
                0, 0, 0, 1 };
            return M4.Mul(M4.FromMatrix(projectionMatrix), view);
        }
    }

    public static class GeometryUtility
    {
        // Unity's order: left, right, bottom, top, near, far; normals point inwards
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            double[] m = camera.WorldToClip();
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                double s = i % 2 == 0 ? 1 : -1;
                double a = m[12] + s * m[row * 4], b = m[13] + s * m[row * 4 + 1], c = m[14] + s * m[row * 4 + 2], d = m[15] + s * m[row * 4 + 3];
                double len = Math.Sqrt(a * a + b * b + c * c);
                Vector3 n = new Vector3((float)(a / len), (float)(b / len), (float)(c / len));
                planes[i] = new Plane(n, -n * (float)(d / len));
            }
            return planes;
        }
    }

    public static class RectTransformUtility
    {
        // screen-space overlay canvases (a missing camera) map world x/y straight to the screen
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null || ReferenceEquals(cam.gameObject, null)) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }

    // 4x4 helpers on row-major double[16]
    internal static class M4
    {
        public static double[] Perspective(float fov, float aspect, float n, float f)
        {
            double t = 1.0 / Math.Tan(fov * Math.PI / 360.0);
            return new double[] { t / aspect, 0, 0, 0, 0, t, 0, 0, 0, 0, -(f + n) / (double)(f - n), -2.0 * f * n / (f - n), 0, 0, -1, 0 };
        }

        public static double[] FromMatrix(Matrix4x4 m)
        {
            return new double[] { m.m00, m.m01, m.m02, m.m03, m.m10, m.m11, m.m12, m.m13, m.m20, m.m21, m.m22, m.m23, m.m30, m.m31, m.m32, m.m33 };
        }

        public static Matrix4x4 ToMatrix(double[] a)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = (float)a[0]; m.m01 = (float)a[1]; m.m02 = (float)a[2]; m.m03 = (float)a[3];
            m.m10 = (float)a[4]; m.m11 = (float)a[5]; m.m12 = (float)a[6]; m.m13 = (float)a[7];
            m.m20 = (float)a[8]; m.m21 = (float)a[9]; m.m22 = (float)a[10]; m.m23 = (float)a[11];
            m.m30 = (float)a[12]; m.m31 = (float)a[13]; m.m32 = (float)a[14]; m.m33 = (float)a[15];
            return m;
        }

        public static double[] Mul(double[] a, double[] b)
        {
            int cols = b.Length / 4;
            double[] r = new double[4 * cols];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < cols; j++)
                    for (int k = 0; k < 4; k++) r[i * cols + j] += a[i * 4 + k] * b[k * cols + j];
            return r;
        }

        public static Vector3 Project(double[] m, double x, double y, double z)
        {
            double[] c = Mul(m, new double[] { x, y, z, 1 });
            return new Vector3((float)(c[0] / c[3]), (float)(c[1] / c[3]), (float)(c[2] / c[3]));
        }

        // Gauss-Jordan with partial pivoting; a singular matrix gives the identity
        public static double[] Inverse(double[] src)
        {
            double[] a = (double[])src.Clone(), r = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i * 4 + c]) > Math.Abs(a[p * 4 + c])) p = i;
                if (Math.Abs(a[p * 4 + c]) < 1e-15) return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
                for (int k = 0; k < 4; k++)
                {
                    double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = r[c * 4 + k]; r[c * 4 + k] = r[p * 4 + k]; r[p * 4 + k] = t;
                }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; r[c * 4 + k] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    double f = a[i * 4 + c];
                    for (int k = 0; k < 4; k++) { a[i * 4 + k] -= f * a[c * 4 + k]; r[i * 4 + k] -= f * r[c * 4 + k]; }
                }
            }
            return r;
        }
    }
}
