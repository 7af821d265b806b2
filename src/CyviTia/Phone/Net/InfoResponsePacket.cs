/*
 * Reads and builds info response packets, whose content is a one-byte request length, the
 * request's UTF-8 bytes, then the response's UTF-8 bytes up to the end that the header's content
 * size marks. Create writes the request after the length byte, and SetText writes the response and
 * sets the content size to cover both.
 */
using System;
using System.Text;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// The answer to an info request: the request's name (its length in the first content byte), then its value.
    /// </summary>
    public class InfoResponsePacket
    {
        public string Request { get; private set; }
        public string Response { get; private set; }

        public InfoResponsePacket(byte[] data)
        {
            int end = RawPacket.HeaderLength + BitConverter.ToUInt16(data, 2);
            int requestLength = data[RawPacket.HeaderLength];
            // With a 3-byte request, the response starts at 6 + 1 + 3 = 10 and runs to 6 plus the
            // content size.
            int responseOffset = RawPacket.HeaderLength + 1 + requestLength;
            Request = Encoding.UTF8.GetString(data, RawPacket.HeaderLength + 1, requestLength);
            Response = Encoding.UTF8.GetString(data, responseOffset, end - responseOffset);
        }

        public static RawPacket Create(byte senderId, string request, string response)
        {
            RawPacket packet = new RawPacket(PacketType.InfoResponse, senderId, RawPacket.MaxSize);
            int requestLength = Encoding.UTF8.GetBytes(request, 0, request.Length, packet.Data, RawPacket.HeaderLength + 1);
            // The length goes into one byte, so the request reads back right only when its UTF-8
            // form is at most 255 bytes.
            packet.Data[RawPacket.HeaderLength] = (byte)requestLength;
            packet.SetText(response, RawPacket.HeaderLength + 1 + requestLength);
            return packet;
        }
    }
}
