namespace CyviTia.Phone.Net
{
    /// <summary>
    /// The kind of a packet, the first byte of its header.
    /// </summary>
    public enum PacketType : byte
    {
        PresenceRequest = 1,
        Presence = 2,
        Leave = 3,
        Message = 4,
        InfoRequest = 5,
        InfoResponse = 6,
        ReadinessReady = 7,
        ReadinessUnready = 8,
        ReadinessRequest = 9,
        GameState = 10,
        ControllerState = 11,
        ControllerData = ControllerState,
        Ping = 12,
        PingResponse = 13,
        File = 14,
    }

    /// <summary>
    /// Where a controller state packet keeps its fields.
    /// </summary>
    public enum GamepadPacketOffset : ushort
    {
        Data = RawPacket.HeaderLength,
        Sequence = RawPacket.HeaderLength + 1,
    }
}
