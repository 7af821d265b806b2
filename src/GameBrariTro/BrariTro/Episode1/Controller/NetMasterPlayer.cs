/*
 * Broadcasts the local player's controller state and character position over a multicast client.
 * It wraps a local APlayer, and each Update packs that player's input into one byte. While the
 * character is alive, it sends that byte with a rising sequence number whenever it changes, and on
 * every second frame anyway.
 */
using CyviTia.Phone.Net;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Controller.Net
{
    public class NetMasterPlayer : NetPlayer
    {
        public NetMasterPlayer(string name, byte ID, APlayer local, MulticastClient client, PlayableCharacter character)
            : base(name,ID,local,client, character)
        {
            // One packet buffer is allocated here and overwritten on every send.
            this.statePacket = new RawPacket(PacketType.ControllerData, ID, 19)
            {
                ContentSize = 5
            };
            frames = 1;
            this.sendSenquence = 1;
            packetHelper = new GameStatePacket() { Packet = statePacket };
        }
        private RawPacket statePacket;
        int sendSenquence;
        private GameStatePacket packetHelper;
        private byte lastSentState;
        private int frames;
        public override void Update()
        {
            base.Update();
            if (!character.Statistics.Dead)
            {
                byte state = local.ControllerStateActual.ConvertToByte();
                // Frames starts at 1, so unchanged sends fall on frames 2, 4, 6 and so on, and a
                // lost packet is repeated within two frames.
                if (state != lastSentState || this.frames % 2 == 0)
                    SendControllerState(state);
                this.frames++;
            }

        }

        protected void SendControllerState(byte state)
        {
            statePacket.Data[(ushort)GamepadPacketOffset.Data] = state;
            // The sequence starts at 1 and grows by one per send; receivers drop any packet whose
            // number is not above the last one they accepted.
            statePacket.SetInt32(sendSenquence++, (ushort)GamepadPacketOffset.Sequence);
            packetHelper.SetSingle(character.Position.X, GameStatePacket.ExtendedHeaderLength);
            packetHelper.SetSingle(character.Position.Y, GameStatePacket.ExtendedHeaderLength + 4);
            client.Send(statePacket);
            lastSentState = state;
        }
    }
}
