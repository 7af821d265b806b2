namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A packet received from a group.
    /// </summary>
    public interface IMulticastPacket
    {
        PacketType Type { get; }
        byte SenderID { get; }
        ushort ContentSize { get; }
        byte[] Data { get; }

        string GetText(int offset, int count);
        int GetInt32(int offset);
        float GetSingle(int offset);
    }
}
