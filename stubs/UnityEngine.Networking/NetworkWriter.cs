// Stand-in for UnityEngine.Networking.NetworkWriter / NetworkReader (Unity is not here): a little-endian binary
// buffer with UNet's packed uint32 and message frames ([ushort payload size][short msgType][payload]).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] m_Buffer = new byte[64];
        int m_Pos;

        public NetworkWriter() { }

        public byte[] ToArray() { var a = new byte[m_Pos]; Buffer.BlockCopy(m_Buffer, 0, a, 0, m_Pos); return a; }
        public byte[] AsArray() => m_Buffer;

        void Put(byte b)
        {
            if (m_Pos == m_Buffer.Length) Array.Resize(ref m_Buffer, m_Pos * 2);
            m_Buffer[m_Pos++] = b;
        }
        void PutLE(uint v, int n) { for (int i = 0; i < n; i++) Put((byte)(v >> (8 * i))); }

        public void Write(byte value) => Put(value);
        public void Write(bool value) => Put(value ? (byte)1 : (byte)0);
        public void Write(short value) => PutLE((ushort)value, 2);
        public void Write(ushort value) => PutLE(value, 2);
        public void Write(int value) => PutLE((uint)value, 4);
        public void Write(uint value) => PutLE(value, 4);
        public void Write(float value) => PutLE(BitConverter.SingleToUInt32Bits(value), 4);
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= 32768) throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            Write((ushort)bytes.Length);
            foreach (var b in bytes) Put(b);
        }

        public void Write(GameObject value)
        {
            var uv = value == null ? null : value.GetComponent<NetworkIdentity>();
            if (value != null && uv == null) Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
            WritePackedUInt32(uv == null ? 0u : uv.netId.Value);
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) { Put((byte)value); return; }
            if (value <= 2287) { Put((byte)((value - 240) / 256 + 241)); Put((byte)((value - 240) % 256)); return; }
            if (value <= 67823) { Put(249); Put((byte)((value - 2288) / 256)); Put((byte)((value - 2288) % 256)); return; }
            if (value <= 16777215) { Put(250); PutLE(value, 3); return; }
            Put(251); PutLE(value, 4);
        }

        internal void WriteBytesAndSize(byte[] bytes) { WritePackedUInt32((uint)bytes.Length); foreach (var b in bytes) Put(b); }

        // A message frame: StartMessage leaves room for the size that FinishMessage fills in.
        internal void StartMessage(short msgType) { m_Pos = 0; Write((ushort)0); Write(msgType); }
        internal void FinishMessage()
        {
            int size = m_Pos - 4;
            m_Buffer[0] = (byte)size; m_Buffer[1] = (byte)(size >> 8);
        }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buffer = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        byte Get()
        {
            if (m_Pos >= m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end (" + m_Buffer.Length + " bytes)");
            return m_Buffer[m_Pos++];
        }
        uint GetLE(int n) { uint v = 0; for (int i = 0; i < n; i++) v |= (uint)Get() << (8 * i); return v; }

        public byte ReadByte() => Get();
        public bool ReadBoolean() => Get() == 1;
        public short ReadInt16() => (short)GetLE(2);
        public ushort ReadUInt16() => (ushort)GetLE(2);
        public int ReadInt32() => (int)GetLE(4);
        public float ReadSingle() => BitConverter.UInt32BitsToSingle(GetLE(4));
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public string ReadString()
        {
            int n = ReadUInt16();
            if (n == 0) return "";
            // Unlike UNet's NetworkReader, which also throws when a string's length is 32768 bytes
            // or more (the limit the writer enforces), this stub only checks that the bytes are in
            // the buffer, so a longer string that fits is read.
            if (m_Pos + n > m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: string of " + n + " bytes past the end");
            var s = Encoding.UTF8.GetString(m_Buffer, m_Pos, n);
            m_Pos += n;
            return s;
        }

        // The object with that network id: the server's own when a server runs here, else the client's.
        public GameObject ReadGameObject()
        {
            var netId = ReadNetworkId();
            if (netId.IsEmpty()) return null;
            return NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = Get();
            if (a0 < 241) return a0;
            byte a1 = Get();
            if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + a1);
            byte a2 = Get();
            if (a0 == 249) return (uint)(2288 + 256 * a1 + a2);
            byte a3 = Get();
            if (a0 == 250) return a1 | (uint)a2 << 8 | (uint)a3 << 16;
            return a1 | (uint)a2 << 8 | (uint)a3 << 16 | (uint)Get() << 24;
        }

        internal byte[] ReadBytesAndSize()
        {
            var bytes = new byte[ReadPackedUInt32()];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Get();
            return bytes;
        }
    }
}
