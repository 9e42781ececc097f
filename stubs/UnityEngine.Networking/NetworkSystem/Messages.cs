// Stand-in for UnityEngine.Networking.NetworkSystem's ready-made messages (Unity is not here), serialized as UNet does.
namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;
        public StringMessage() { }
        public StringMessage(string v) { value = v; }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }

    public class IntegerMessage : MessageBase
    {
        public int value;
        public IntegerMessage() { }
        public IntegerMessage(int v) { value = v; }
        public override void Deserialize(NetworkReader reader) { value = (int)reader.ReadPackedUInt32(); }
        public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32((uint)value); }
    }

    public class EmptyMessage : MessageBase
    {
        public override void Deserialize(NetworkReader reader) { }
        public override void Serialize(NetworkWriter writer) { }
    }
}
