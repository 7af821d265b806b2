/*
 * Typed view over a RawPacket's byte buffer for game-state messages. A header region of
 * SequenceLength bytes comes first, then a type byte at offset 6 and a sequence number from offset
 * 7. The message body starts at ExtendedHeaderLength, 11. Each property reads or writes its own
 * offset directly in Packet.Data, so Packet must be set first. Which properties are meaningful
 * depends on Type, because the respawn, power-up and statistics fields reuse the same body bytes.
 */
using System;
using Microsoft.Xna.Framework;
using CyviTia.Phone.Net;
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Controller.Net
{
    public class GameStatePacket
    {
        /// <summary>
        /// The offsets below build on this: type at 5 + 1 = 6, sequence at 5 + 2 = 7.
        /// </summary>
        public const ushort SequenceLength = 5;
        /// <summary>
        /// Body start is 5 + 6 = 11, which leaves offsets 7 to 10 for the four-byte sequence int.
        /// </summary>
        public const ushort ExtendedHeaderLength = SequenceLength + 6;

        public RawPacket Packet { get; set; }

        public GameStatePacketType Type
        {
            get
            {
                return (GameStatePacketType)Packet.Data[GameStatePacket.SequenceLength + 1];
            }
            set
            {
                // Setting the type also sets the content size for fixed-size types: 14 for a
                // respawn, 11 for a power-up reset and 9 for statistics. The two character-state
                // types leave ContentSize as it was.
                Packet.Data[GameStatePacket.SequenceLength + 1] = (byte)value;

                switch (value) {
                    case GameStatePacketType.NextCharacterRespawn: {
                            Packet.ContentSize = 14;
                        }; break;
                    case GameStatePacketType.PowerupReset: {
                            Packet.ContentSize = 11;
                        }; break;
                    case GameStatePacketType.CharacterStatistics: {
                            Packet.ContentSize = 9;
                        }; break;
                    case GameStatePacketType.CharacterStateL:
                    case GameStatePacketType.CharacterStateR:
                        break;
                }
            }
        }

        public int Sequence
        {
            get
            {
                return Packet.GetInt32(GameStatePacket.SequenceLength + 2);
            }
            set
            {
                Packet.SetInt32(value, GameStatePacket.SequenceLength + 2);
            }
        }

        public Vector2 CharacterRespawn
        {
            get
            {
                // Respawn body: X float at 11 and Y float at 15, with the killer byte at 19.
                return new Vector2(Packet.GetSingle(GameStatePacket.ExtendedHeaderLength), Packet.GetSingle(GameStatePacket.ExtendedHeaderLength + 4));
            }
            set
            {
                SetSingle(value.X, GameStatePacket.ExtendedHeaderLength);
                SetSingle(value.Y, GameStatePacket.ExtendedHeaderLength + 4);
            }
        }

        public Byte KilledBy
        {
            get
            {
                return Packet.Data[GameStatePacket.ExtendedHeaderLength + 8];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength + 8] = value;
            }
        }

        public Byte PowerUpID
        {
            get
            {
                // Power-up reset body: ID at 11, next type at 12 and next time float at 16. The ID
                // shares offset 11 with the respawn X and Stats_Deaths.
                return Packet.Data[GameStatePacket.ExtendedHeaderLength];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength] = value;
            }
        }

        public PowerUpType NextPowerUpType
        {
            get
            {
                return ((PowerUpType)Packet.Data[GameStatePacket.ExtendedHeaderLength + 1]);
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength + 1] = (byte)value;
            }
        }

        public Single NextPowerUpTime
        {
            get
            {
                return Packet.GetSingle(GameStatePacket.ExtendedHeaderLength + 5);
            }
            set
            {
                SetSingle(value, GameStatePacket.ExtendedHeaderLength + 5);
            }
        }

        public Byte Stats_Deaths
        {
            get
            {
                // Statistics body: deaths, lives, kills and kill streak, one byte each at offsets
                // 11 to 14.
                return Packet.Data[GameStatePacket.ExtendedHeaderLength];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength] = value;
            }
        }

        public Byte Stats_Lives
        {
            get
            {
                return Packet.Data[GameStatePacket.ExtendedHeaderLength + 1];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength + 1] = value;
            }
        }

        public Byte Stats_Kills
        {
            get
            {
                return Packet.Data[GameStatePacket.ExtendedHeaderLength + 2];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength + 2] = value;
            }
        }

        public Byte Stats_KillStreak
        {
            get
            {
                return Packet.Data[GameStatePacket.ExtendedHeaderLength + 3];
            }
            set
            {
                Packet.Data[GameStatePacket.ExtendedHeaderLength + 3] = value;
            }
        }

        public void SetSingle(float value, int offset)
        {
            // BitConverter gives the float's bytes in the machine's byte order, and they are
            // copied straight into the buffer at the offset.
            Byte[] buf = BitConverter.GetBytes(value);
            Array.Copy(buf, 0, Packet.Data, offset, buf.Length);
        }

        public Vector2 GetVector(UInt16 offset)
        {
            // Reads two consecutive floats, X at the offset and Y four bytes later, the same
            // layout CharacterRespawn uses.
            return new Vector2(Packet.GetSingle(offset), Packet.GetSingle((UInt16)(offset + 4)));
        }
    }
}
