/*
 * Represents a remote player whose input arrives as network packets. Each packet goes to
 * Update(packet), which keeps only newer sequence numbers and turns the data byte into the current
 * gamepad state. The per-frame Update advances the wrapped local player and clears the input once
 * packets stop.
 */
using System;
using BrariTro.Episode1.Components;
using CyviTia.Phone.Net;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Controller.Net
{
    public class NetPlayer : APlayer
    {
        public byte ID { get; private set; }
        protected APlayer local;
        protected MulticastClient client;
        protected DateTime lastPacketTime;
        protected int receiveSequnece;

        protected PlayableCharacter character;

        public NetPlayer(string name, byte ID, APlayer local, MulticastClient client, PlayableCharacter character)
            : base(name)
        {
            this.ID = ID;
            this.receiveSequnece = 0;
            this.local = local;
            this.client = client;
            this.character = character;
        }
        public Vector2 DesiredPosition;
        public void Update(IMulticastPacket packet)
        {
            int current = packet.GetInt32((ushort)GamepadPacketOffset.Sequence);
            // Only a strictly higher sequence is accepted, so duplicates and late packets are
            // dropped; the counter starts at 0, so the first number a sender uses, 1, passes.
            if (current > receiveSequnece)
            {
                receiveSequnece = current;
                lastPacketTime = DateTime.Now;
                last = actual;
                actual = new VirtualGamepadState(new byte[]{packet.Data[(ushort)GamepadPacketOffset.Data]});
            }
        }
        public override void Update()
        {
            local.Update();
            TimeSpan span = DateTime.Now - lastPacketTime;
            // More than 1.5 seconds without an accepted packet resets input to the default state;
            // before any packet arrives, lastPacketTime is DateTime's default, so the state stays
            // default.
            if (span.TotalSeconds > 1500.0/1000f)
                actual = VirtualGamepadState.Default;

        }

        public override void Dispose()
        {
            local.Dispose();
        }
    }
}
