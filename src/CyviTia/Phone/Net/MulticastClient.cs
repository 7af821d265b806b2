/*
 * Joins a UDP multicast group on the interface named by an environment variable, learns the other
 * members from their presence packets, and hands the remaining packets to a chain of processors.
 * JoinGroup opens the socket, starts a background receive thread on it and sends a presence
 * request. A thread-pool callback then waits DiscoveryTime, takes the lowest id not yet in
 * Presence and announces it. The receive thread handles presence, leave and ping-response packets
 * itself and offers every other packet to the processors in the order they were added. SyncRoot
 * guards socket, joinNumber and Presence, and joinNumber lets a late CompleteJoin see that a later
 * LeaveGroup or JoinGroup has overtaken it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A member of a UDP multicast group. Members announce themselves with presence packets and are told apart
    /// by the ids in the packets; every packet received (its own too) goes to the packet processors, on the
    /// receiving thread, until one of them takes it.
    /// </summary>
    public class MulticastClient
    {
        /// <summary>
        /// The environment variable naming the address of the interface that groups are joined and sent on.
        /// </summary>
        public const string InterfaceSetting = "BRARITRO_NET_INTERFACE";
        /// <summary>
        /// RunPingTest overwrites this file in isolated storage (FileMode.Create) on each test.
        /// </summary>
        public const string PingLog = "pingtest.log";

        /// <summary>
        /// CompleteJoin gives up when the lowest free id reaches this value, so ids run from 1 to
        /// 15; 0 means no id.
        /// </summary>
        const int MaxMembers = 16;
        /// <summary>
        /// Number of pings sent per test, 100 ms apart.
        /// </summary>
        const int PingCount = 10;
        const int FileChunk = 1024;
        /// <summary>
        /// Presence answers arriving after this wait are not considered when the id is chosen.
        /// </summary>
        static readonly TimeSpan DiscoveryTime = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Null whenever the client is not in a group; set and cleared under SyncRoot, while Send
        /// reads it without the lock.
        /// </summary>
        Socket socket;
        IPEndPoint group;
        IPAddress localInterface;
        /// <summary>
        /// Written into every sent packet and compared with every received one, so groups sharing a
        /// port ignore each other.
        /// </summary>
        ushort groupTag;
        /// <summary>
        /// Bumped by each JoinGroup and LeaveGroup; CompleteJoin proceeds only if the number it was
        /// queued with still matches.
        /// </summary>
        int joinNumber;
        /// <summary>
        /// Guarded by locking the list itself, not SyncRoot.
        /// </summary>
        List<Func<IMulticastPacket, bool>> processors;
        /// <summary>
        /// Non-null only while a ping test collects answers; PingAnswered adds to it from the
        /// receive thread.
        /// </summary>
        List<string> pingAnswers;
        /// <summary>
        /// Started once, so all ping timestamps and round trips use the same tick base.
        /// </summary>
        Stopwatch clock;

        public MulticastClient(Game game)
        {
            SyncRoot = new object();
            Presence = new ObservableCollection<GroupMember>();
            processors = new List<Func<IMulticastPacket, bool>>();
            clock = Stopwatch.StartNew();
            ClientName = string.Empty;
            // The Leave packet then goes out when the game exits; game may be null, and then no
            // handler is attached.
            if (game != null)
                game.Exiting += (sender, e) => LeaveGroup();
        }

        public string ClientName { get; set; }
        /// <summary>
        /// 0 before CompleteJoin assigns an id and again after LeaveGroup.
        /// </summary>
        public byte MyID { get; private set; }
        public bool InClub { get; private set; }
        /// <summary>
        /// Presence, MyID and InClub are changed under this lock, on the receive thread too.
        /// </summary>
        public object SyncRoot { get; private set; }

        /// <summary>
        /// The group's members, this one included, in the order of their ids.
        /// </summary>
        public ObservableCollection<GroupMember> Presence { get; private set; }

        /// <summary>
        /// Raised with true from a thread-pool thread after CompleteJoin, with false on the thread
        /// that called LeaveGroup.
        /// </summary>
        public event Action<MulticastClient, bool> GroupMembershipChanged;
        /// <summary>
        /// Raised on the calling thread when the setting, the addresses or the socket setup fail;
        /// no receive thread is started then.
        /// </summary>
        public event Action<Exception> InitializationFailed;

        /// <summary>
        /// Opens the group and asks who is there; after a short wait takes the lowest free id, announces
        /// itself and raises GroupMembershipChanged, on another thread.
        /// </summary>
        public void JoinGroup(string address, int port)
        {
            // Closes any earlier socket and bumps joinNumber, so a pending CompleteJoin of an
            // earlier join does nothing.
            LeaveGroup();

            Socket s = null;
            try
            {
                string setting = Environment.GetEnvironmentVariable(InterfaceSetting);
                // A missing or empty setting throws into the catch below and is reported through
                // InitializationFailed.
                if (string.IsNullOrEmpty(setting))
                    throw new InvalidOperationException(InterfaceSetting + " names no network interface.");
                localInterface = IPAddress.Parse(setting);
                IPAddress groupAddress = IPAddress.Parse(address);

                s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReuseAddress lets several clients on one machine bind the same port.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Any, port));
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(groupAddress, localInterface));
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localInterface.GetAddressBytes());
                // With loopback on, this client receives its own packets, which Process,
                // ProcessPing and the Leave case must allow for.
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

                byte[] bytes = groupAddress.GetAddressBytes();
                groupTag = (ushort)(bytes[2] << 8 | bytes[3]);
                group = new IPEndPoint(groupAddress, port);
            }
            catch (Exception ex)
            {
                if (s != null)
                    s.Close();
                if (InitializationFailed != null)
                    InitializationFailed(ex);
                return;
            }

            int number;
            lock (SyncRoot)
            {
                socket = s;
                // The number is taken under the lock so CompleteJoin can later tell whether this
                // join is still current.
                number = ++joinNumber;
            }

            // The thread gets this socket as its state, so it keeps reading this socket only and
            // ends when ReceiveFrom throws after it closes.
            new Thread(Receive) { IsBackground = true, Name = "MulticastClient " + address }.Start(s);
            // MyID is still 0 here, so receivers do not record this client and only members with
            // an id answer.
            SendPresencePacket(PacketType.PresenceRequest);
            ThreadPool.QueueUserWorkItem(CompleteJoin, number);
        }

        void CompleteJoin(object number)
        {
            // Presence answers received during the wait fill Presence through UpdateMember.
            Thread.Sleep(DiscoveryTime);
            lock (SyncRoot)
            {
                // A null socket means the group was left meanwhile; a different number means a
                // later join or leave happened.
                if (socket == null || joinNumber != (int)number)
                    return;

                // Example: with ids 1, 2 and 4 present, id becomes 3; with 1 to 15 all taken it
                // reaches 16 and the client leaves.
                byte id = 1;
                while (Presence.Any(m => m.ID == id))
                    id++;
                if (id >= MaxMembers)
                {
                    // Monitor locks are re-entrant, so LeaveGroup runs here; InClub is still
                    // false, so no Leave packet goes out.
                    LeaveGroup();
                    return;
                }

                MyID = id;
                // The own entry uses the interface address and the group port rather than an
                // address seen in a packet.
                InsertMember(new GroupMember() { ID = id, Name = ClientName, EndPoint = new IPEndPoint(localInterface, group.Port) });
                InClub = true;
            }

            // Sent and raised outside the lock, so handlers can take SyncRoot themselves.
            SendPresencePacket(PacketType.Presence);

            if (GroupMembershipChanged != null)
                GroupMembershipChanged(this, true);
        }

        /// <summary>
        /// Says goodbye to the group and closes it.
        /// </summary>
        public void LeaveGroup()
        {
            Socket s;
            lock (SyncRoot)
            {
                s = socket;
                if (s == null)
                    return;

                // Sent before socket is cleared, because Send reads that field, and only when an
                // id was assigned.
                if (InClub)
                    Send(new RawPacket(PacketType.Leave, MyID, RawPacket.HeaderLength));

                // Clearing the field under the lock before closing makes Send, UpdateMember and
                // CompleteJoin see the client gone.
                socket = null;
                joinNumber++;
                InClub = false;
                MyID = 0;
                Presence.Clear();
            }

            try
            {
                // A failed DropMembership is ignored; the socket is closed either way.
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(group.Address, localInterface));
            }
            catch (SocketException)
            {
            }
            // Closing makes the blocked ReceiveFrom throw, which ends the receive thread.
            s.Close();

            if (GroupMembershipChanged != null)
                GroupMembershipChanged(this, false);
        }

        public GroupMember GetMemberLocked(byte id)
        {
            lock (SyncRoot)
            {
                // First throws InvalidOperationException when no member has the id, such as a
                // sender whose presence has not arrived yet.
                return Presence.First(m => m.ID == id);
            }
        }

        public GroupMember GetSender(IMulticastPacket packet)
        {
            return GetMemberLocked(packet.SenderID);
        }

        /// <summary>
        /// Announces this member's name and asks every member for theirs.
        /// </summary>
        public void SendPresenceRequest()
        {
            SendPresencePacket(PacketType.PresenceRequest);
        }

        public void SendMessage(string text)
        {
            SendText(PacketType.Message, text);
        }

        public void SendInfoRequest(string name)
        {
            SendText(PacketType.InfoRequest, name);
        }

        public void SendInfoResponse(string name, string value)
        {
            Send(InfoResponsePacket.Create(MyID, name, value));
        }

        public void Send(RawPacket packet)
        {
            Socket s = socket;
            if (s == null)
                return;

            packet.Group = groupTag;
            try
            {
                // Only Length bytes, header plus ContentSize, are sent, not the whole buffer.
                s.SendTo(packet.Data, 0, packet.Length, SocketFlags.None, group);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void SendText(PacketType type, string text)
        {
            // SetText shrinks ContentSize to the encoded text; example: "Ann" gives ContentSize 3
            // and Length 9.
            RawPacket packet = new RawPacket(type, MyID, RawPacket.MaxSize);
            packet.SetText(text, RawPacket.HeaderLength);
            Send(packet);
        }

        void SendPresencePacket(PacketType type)
        {
            SendText(type, ClientName);
        }

        public void AddPacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                processors.Add(processor);
            }
        }

        public void AddUniquePacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                // Delegates are equal when they have the same method and target, so adding the
                // same handler twice is skipped.
                if (!processors.Contains(processor))
                    processors.Add(processor);
            }
        }

        public void RemovePacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                // List.Remove takes out the first equal delegate only.
                processors.Remove(processor);
            }
        }

        void Receive(object state)
        {
            Socket s = (Socket)state;
            while (true)
            {
                // A fresh buffer per datagram, so a processor keeping a packet does not see it
                // overwritten.
                RawPacket packet = new RawPacket();
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = s.ReceiveFrom(packet.Data, ref from);
                }
                catch (Exception)
                {
                    // Any receive error, including the one from a closed socket, ends this thread.
                    return;
                }

                // Drops datagrams shorter than the header, tagged for another group, or shorter
                // than their content size claims; example: 8 bytes with ContentSize 5 (Length 11)
                // is dropped.
                if (length < RawPacket.HeaderLength || packet.Group != groupTag || length < packet.Length)
                    continue;

                try
                {
                    Process(packet, (IPEndPoint)from);
                }
                catch (Exception ex)
                {
                    // Errors are logged so one bad packet does not stop the receive loop.
                    Console.Error.WriteLine(ex);
                }
            }
        }

        void Process(RawPacket packet, IPEndPoint from)
        {
            switch (packet.Type)
            {
                case PacketType.PresenceRequest:
                    // SenderID 0 is a joiner without an id yet, so it is not recorded.
                    if (packet.SenderID != 0)
                        UpdateMember(packet, from);
                    if (InClub)
                        SendPresencePacket(PacketType.Presence);
                    return;
                case PacketType.Presence:
                    UpdateMember(packet, from);
                    return;
                case PacketType.Leave:
                    lock (SyncRoot)
                    {
                        GroupMember member = Presence.FirstOrDefault(m => m.ID == packet.SenderID);
                        // The own entry is kept even when the own Leave packet loops back.
                        if (member != null && packet.SenderID != MyID)
                            Presence.Remove(member);
                    }
                    return;
                case PacketType.PingResponse:
                    // The first content byte is the pinger's id copied back by ProcessPing, so
                    // only answers to this client's pings are counted.
                    if (packet.Data[RawPacket.HeaderLength] == MyID)
                        PingAnswered(packet);
                    return;
            }

            Func<IMulticastPacket, bool>[] list;
            lock (processors)
            {
                // The copy lets processors add or remove processors while being called, outside
                // the lock.
                list = processors.ToArray();
            }
            foreach (var processor in list)
            {
                // The first processor that returns true stops the chain.
                if (processor(packet))
                    break;
            }
        }

        void UpdateMember(RawPacket packet, IPEndPoint from)
        {
            string name = packet.GetText(RawPacket.HeaderLength, packet.ContentSize);
            lock (SyncRoot)
            {
                // Presence packets arriving after LeaveGroup are ignored, so Presence stays empty.
                if (socket == null)
                    return;

                GroupMember member = Presence.FirstOrDefault(m => m.ID == packet.SenderID);
                if (member == null)
                {
                    InsertMember(new GroupMember() { ID = packet.SenderID, Name = name, EndPoint = from });
                }
                else if (member.Name != name)
                {
                    member.Name = name;
                    // Reassigning the item raises a Replace notification so observers see the new
                    // name; the EndPoint is never updated.
                    Presence[Presence.IndexOf(member)] = member;
                }
            }
        }

        void InsertMember(GroupMember member)
        {
            int index = 0;
            // Keeps Presence sorted by id; example: ids 1, 3, 5 and a new 4 give index 2.
            while (index < Presence.Count && Presence[index].ID < member.ID)
                index++;
            Presence.Insert(index, member);
        }

        /// <summary>
        /// A packet processor that answers the pings of the other members.
        /// </summary>
        public bool ProcessPing(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.Ping)
            {
                // The own ping looped back is not answered but still returns true, so no later
                // processor sees it.
                if (packet.SenderID != MyID)
                {
                    // The whole content (pinger id, sequence, timestamp) is echoed, so the pinger
                    // measures the round trip on its own clock.
                    RawPacket answer = new RawPacket(PacketType.PingResponse, MyID, packet.ContentSize + RawPacket.HeaderLength);
                    Array.Copy(packet.Data, RawPacket.HeaderLength, answer.Data, RawPacket.HeaderLength, packet.ContentSize);
                    Send(answer);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pings the group a few times and writes the members' round trips to pingtest.log in the isolated storage.
        /// </summary>
        public void PingTest()
        {
            ThreadPool.QueueUserWorkItem(RunPingTest);
        }

        void RunPingTest(object state)
        {
            List<string> answers = new List<string>();
            pingAnswers = answers;

            // Content: pinger id at +0, sequence number at +1 (4 bytes), clock ticks at +5 (8
            // bytes), 13 in all.
            RawPacket ping = new RawPacket(PacketType.Ping, MyID, RawPacket.HeaderLength + 13);
            ping.Data[RawPacket.HeaderLength] = MyID;
            for (int i = 0; i < PingCount; i++)
            {
                ping.SetInt32(i, RawPacket.HeaderLength + 1);
                // One packet is reused, so the sequence and time are rewritten before each send.
                BitConverter.TryWriteBytes(new Span<byte>(ping.Data, RawPacket.HeaderLength + 5, 8), clock.ElapsedTicks);
                Send(ping);
                Thread.Sleep(100);
            }
            // Answers after this extra second are dropped because pingAnswers is cleared.
            Thread.Sleep(1000);
            pingAnswers = null;

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(PingLog, FileMode.Create)))
            {
                writer.WriteLine("Ping test {0:u}, {1} as {2}. {3}, {4} pings", DateTime.UtcNow, group, MyID, ClientName, PingCount);
                // PingAnswered may still hold the list from before it was cleared, so writing
                // takes the same lock.
                lock (answers)
                {
                    foreach (string line in answers)
                        writer.WriteLine(line);
                    writer.WriteLine("{0} answers", answers.Count);
                }
            }
        }

        void PingAnswered(RawPacket packet)
        {
            List<string> answers = pingAnswers;
            if (answers == null)
                return;

            // Example: Frequency 10,000,000 and a tick difference of 25,000 give 2.5 ms.
            double ms = (clock.ElapsedTicks - BitConverter.ToInt64(packet.Data, RawPacket.HeaderLength + 5)) * 1000.0 / Stopwatch.Frequency;
            GroupMember member;
            lock (SyncRoot)
            {
                member = Presence.FirstOrDefault(m => m.ID == packet.SenderID);
            }
            lock (answers)
            {
                answers.Add(string.Format("{0} {1}. {2}: {3:0.000} ms", packet.GetInt32(RawPacket.HeaderLength + 1), packet.SenderID, member != null ? member.Name : "?", ms));
            }
        }

        /// <summary>
        /// Sends a file to the group in chunks: the name (its length first), the offset, the bytes; an empty chunk ends it.
        /// </summary>
        public void UploadFile(Stream stream, string name)
        {
            RawPacket packet = new RawPacket(PacketType.File, MyID, RawPacket.MaxSize);
            // The name's byte length goes into a single byte before the name.
            int nameLength = Encoding.UTF8.GetBytes(name, 0, name.Length, packet.Data, RawPacket.HeaderLength + 1);
            packet.Data[RawPacket.HeaderLength] = (byte)nameLength;
            // Example: name "a.txt" (5 bytes) puts the offset at 6 + 1 + 5 = 12 and the data at
            // 16.
            int offsetAt = RawPacket.HeaderLength + 1 + nameLength;
            int read;
            int offset = 0;
            // The offset field tells where each chunk's bytes start in the file; the last packet
            // has no data and carries the file length.
            do
            {
                // Read may return fewer than FileChunk bytes; the chunk is sized by what was read.
                read = stream.Read(packet.Data, offsetAt + 4, FileChunk);
                packet.SetInt32(offset, offsetAt);
                // Counts the length byte, name, offset and data; example: 12 + 4 + 1024 - 6 =
                // 1034.
                packet.ContentSize = (ushort)(offsetAt + 4 + read - RawPacket.HeaderLength);
                Send(packet);
                offset += read;
            }
            while (read > 0);
        }
    }
}
