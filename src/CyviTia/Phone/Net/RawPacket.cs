using System;
using System.Text;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A packet as it goes on the wire: a six-byte header (type, sender, content size, group), then the content.
    /// </summary>
    public class RawPacket : IMulticastPacket
    {
        public const int HeaderLength = 6;
        public const int MaxSize = 1400;

        public RawPacket()
            : this(MaxSize)
        {
        }

        public RawPacket(int size)
        {
            Data = new byte[size];
            ContentSize = (ushort)(size - HeaderLength);
        }

        public RawPacket(PacketType type, byte senderId, int size)
            : this(size)
        {
            Type = type;
            SenderID = senderId;
        }

        public byte[] Data { get; private set; }

        public PacketType Type
        {
            get { return (PacketType)Data[0]; }
            set { Data[0] = (byte)value; }
        }

        public byte SenderID
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        /// <summary>
        /// Bytes after the header.
        /// </summary>
        public ushort ContentSize
        {
            get { return BitConverter.ToUInt16(Data, 2); }
            set { BitConverter.TryWriteBytes(new Span<byte>(Data, 2, 2), value); }
        }

        /// <summary>
        /// The group the packet was sent to (the last two bytes of its address), to tell groups on one port apart.
        /// </summary>
        public ushort Group
        {
            get { return BitConverter.ToUInt16(Data, 4); }
            set { BitConverter.TryWriteBytes(new Span<byte>(Data, 4, 2), value); }
        }

        public int Length { get { return HeaderLength + ContentSize; } }

        public string GetText(int offset, int count)
        {
            return Encoding.UTF8.GetString(Data, offset, count);
        }

        public void SetText(string text, int offset)
        {
            ContentSize = (ushort)(offset - HeaderLength + Encoding.UTF8.GetBytes(text, 0, text.Length, Data, offset));
        }

        public int GetInt32(int offset)
        {
            return BitConverter.ToInt32(Data, offset);
        }

        public void SetInt32(int value, int offset)
        {
            BitConverter.TryWriteBytes(new Span<byte>(Data, offset, 4), value);
        }

        public float GetSingle(int offset)
        {
            return BitConverter.ToSingle(Data, offset);
        }
    }
}
