using System;
using CyviTia.Phone.Net;
using System.Collections.Generic;

namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// Collects controller-state packets from the multicast client on its callback and applies them
    /// to per-sender gamepad slots only when Update is called.
    /// </summary>
    public class RemoteGamepadReceiver : IDisposable
    {
        /// <summary>
        /// Obiecte obsolete. Folosind indexul, o intrare din array de referinţează ultimul pachet trimis de către player-ul respectiv.
        /// </summary>
        RemoteGamepad[] playersGamepad;
        /// <summary>
        /// A snapshot of one received packet, held in the queue until Update applies it.
        /// </summary>
        struct QueueItem
        {
            public int sequence;
            public byte state;
            public byte sender;
        }

        /// <summary>
        /// Elemente sunt adăugate in callback-ul şi sunt preluate la Update.
        /// </summary>
        Queue<QueueItem> incomingStates;

        /// <summary>
        /// Synchronization lock
        /// </summary>
        BrariTro.Util.SpinLock spin;

        /// <summary>
        /// Packet send of recive
        /// </summary>
        CyviTia.Phone.Net.MulticastClient client;

        volatile bool locked;

        /// <summary>
        /// Throws if the client is not in the club. Every slot starts at
        /// VirtualGamepadState.Default with sequence -1.
        /// </summary>
        public RemoteGamepadReceiver(CyviTia.Phone.Net.MulticastClient client)
        {
            spin = new BrariTro.Util.SpinLock(100);
            this.client = client;
            if (!client.InClub)
                throw new InvalidOperationException("Client must be in the club");

            SyncRoot = new object();
            this.client.AddPacketProcessor(ProcessPacket);

            // There are 16 slots, indexed directly by sender ID. UpdateSequence drops packets from
            // higher IDs.
            playersGamepad = new RemoteGamepad[16];
            for (int i = 0; i < playersGamepad.Length; i++)
            {
                playersGamepad[i] = new RemoteGamepad(VirtualGamepadState.Default);
            }
            incomingStates = new Queue<QueueItem>();
        }

        /// <summary>
        /// Used to synchronize game updates with gamepad input updates
        /// </summary>
        public object SyncRoot { get; private set; }

        /// <summary>
        /// playerIndex must be below 16, or the array access throws.
        /// </summary>
        public VirtualGamepadState GetState(byte playerIndex)
        {
            return playersGamepad[playerIndex].state;
        }

        /// <summary>
        /// Only enqueues, so the callback does little work. It returns true only for
        /// ControllerState packets and false for every other type.
        /// </summary>
        private bool ProcessPacket(IMulticastPacket packet)
        {
            switch (packet.Type)
            {
                case PacketType.ControllerState:
                    // The queue is shared with Update, so both enqueue and dequeue happen under
                    // the same spin lock.
                    spin.Lock();
                    incomingStates.Enqueue(
                        new QueueItem()
                        {
                            sender = packet.SenderID,
                            sequence = packet.GetInt32((ushort)GamepadPacketOffset.Sequence),
                            state = packet.Data[(ushort)GamepadPacketOffset.Data]
                        });
                    spin.Unlock();
                    return true;
            }
            return false;
        }

        private void UpdateSequence(int seq, byte state, byte sender)
        {
            if (sender >= playersGamepad.Length)
                return;
            // Array elements are variables, so Update changes the stored struct in place rather
            // than a copy.
            playersGamepad[sender].Update(state, seq);
        }

        public void Update()
        {
            // proceseaza toate elementele acumulate
            spin.Lock();
            // The whole backlog is drained under one lock. Several packets from one sender
            // collapse to the highest sequence.
            while (incomingStates.Count > 0)
            {
                var qi = incomingStates.Dequeue();
                UpdateSequence(qi.sequence, qi.state, qi.sender);
            }
            spin.Unlock();

            // in cazul in care un juctor a disparut, actualizeaza starea lui in idle
            for (int i = 0; i < playersGamepad.Length; i++)
            {
                // Runs after draining, so a slot that just got a packet is not reset in the same
                // call.
                playersGamepad[i].UpdateIdle();
            }
        } // Update

        #region IDisposable Members

        public void Dispose() 
        {
            // After this call no further packets are queued. Queued items still get applied if
            // Update is called again.
            client.RemovePacketProcessor(ProcessPacket);
        }

        #endregion

        // structură obsoletă
        private struct RemoteGamepad
        {
            /// <summary>
            /// Starea ultimului pachet.
            /// </summary>
            public VirtualGamepadState state;

            /// <summary>
            /// Momentul la care a fost primit ultimul pachet.
            /// </summary>
            public DateTime lastPacketDate;

            /// <summary>
            /// Numărul de secvenţă al ultimului pachet.
            /// </summary>
            public int sequence;

            public RemoteGamepad(VirtualGamepadState initialState) 
            {
                state = initialState;
                lastPacketDate = DateTime.Now;
                // With -1 as the starting value, the first packet with sequence 0 or higher is
                // accepted.
                sequence = -1;
            }

            public void Update(byte state, int seq) 
            {
                // Packets with a sequence equal to or below the last accepted one are ignored as
                // duplicates or out of order.
                if (seq > sequence) 
                {
                    this.state = new VirtualGamepadState(new byte[]{ state });
                    this.sequence = seq;
                    lastPacketDate = DateTime.Now;
                }
            }

            public void UpdateIdle() 
            {
                // A sender silent for more than 100 ms falls back to the default state, so no
                // button stays held.
                if ((DateTime.Now - lastPacketDate).TotalMilliseconds > 100)
                    state = VirtualGamepadState.Default;
            }
        }
    }
}
