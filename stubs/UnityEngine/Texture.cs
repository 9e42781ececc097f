// Stand-in for UnityEngine textures, sprites and Graphics (Unity is not here): sizes, settings and pixels are kept;
// ImageConversion writes a real PNG of the pixels and reads a PNG's size; Graphics.Blit hands the source to the material. Nothing is drawn.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;
        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private byte[] m_Encoded;

        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { m_Encoded = null; }

        internal byte[] Encoded { get { return m_Encoded; } }

        internal void Load(int w, int h, byte[] encoded) { m_Width = w; m_Height = h; m_Encoded = encoded; }
    }

    public class RenderTexture : Texture { }

    public static class ImageConversion
    {
        static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // a PNG read in is given back as it came; otherwise an RGBA PNG of the texture's size (pixels are never set by
        // the game's code, so they are transparent black)
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex.Encoded != null) return (byte[])tex.Encoded.Clone();
            int w = tex.width, h = tex.height;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * 4];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(s_Signature, 0, 8);
            byte[] ihdr = new byte[13];
            WriteInt(ihdr, 0, w); WriteInt(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // reads the size from the PNG header; the pixels are not decoded
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != s_Signature[i]) return false;
            tex.Load(ReadInt(data, 16), ReadInt(data, 20), (byte[])data.Clone());
            return true;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        static void WriteInt(byte[] a, int o, int v) { a[o] = (byte)(v >> 24); a[o + 1] = (byte)(v >> 16); a[o + 2] = (byte)(v >> 8); a[o + 3] = (byte)v; }

        static int ReadInt(byte[] a, int o) { return (a[o] << 24) | (a[o + 1] << 16) | (a[o + 2] << 8) | a[o + 3]; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public static class Graphics
    {
        // the material's _MainTex is the source, as Unity sets it for the shader that draws into dest
        public static void Blit(Texture source, RenderTexture dest, Material mat) { if (mat != null) mat.mainTexture = source; }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // the sprite's rectangle in its texture's UV space: (xMin, yMin, xMax, yMax)
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            Texture2D t = sprite.texture;
            if (t == null || t.width == 0 || t.height == 0) return Vector4.zero;
            Rect r = sprite.rect;
            return new Vector4(r.x / t.width, r.y / t.height, (r.x + r.width) / t.width, (r.y + r.height) / t.height);
        }
    }
}
