/*
 * Runs a multicast game session either as host (Master) or as joiner (Slave). The host keeps the
 * game settings in GameInfo and answers info requests for them. A joiner polls on a 100 ms timer
 * for each setting it lacks, until GameInfo holds every key or a key goes unanswered too long.
 * Info responses, readiness changes, and the success or failure of creating or downloading are all
 * applied through work items on WorkItemScheduler.Current at priority 0, so a scheduler must exist
 * before the session is used. Close and Hold undo the packet processors that CreateGameSession and
 * JoinGameSession register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviTia.Phone.Net;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;
using System.IO.IsolatedStorage;

namespace BrariTro.Episode1.Controller.Net
{
    public class GameSession
    {
        public enum ConnectionType
        {
            None,
            Master,
            Slave
        }

        /// <summary>
        /// These constants are the GameInfo keys, and through reflection in the constructor they
        /// also make up the list of requests a joiner sends.
        /// </summary>
        public const string Level = "Level";
        public const string PlayerCount = "PlayerCount";
        public const string GameType = "GameType";
        public const string LivesNumber = "LivesNumber";
        public const string LevelTime = "LevelTime";
        public const string FragLimit = "FragLimit";

        MulticastClient client;
        string[] requests;
        XNATimer timerDownload;
        string lastSentRquest;
        /// <summary>
        /// Counts consecutive download ticks that re-sent the same request; SendInfoRequests resets
        /// it.
        /// </summary>
        int repeated;
        object SyncRoot;
        XNATimer timerCheckReadiness;
        bool ready;
        RawPacket packet;

        Game game;

        public Dictionary<string, string> GameInfo { get; private set; }
        public ConnectionType Connection { get; private set; }

        public event Action<string> GameInfoChanged;
        public event Action<GameSession, bool> CreateGameSessionSuccess;
        public event Action<GameSession, bool> GameInfoDownloadSuccess;
        public event Action<GameSession> GameSessionReady;
        public event Action<GroupMember> ReadinessChanged;

        /// <summary>
        /// Setting Ready does nothing while not connected, and it sends a readiness packet only
        /// when the value actually changes.
        /// </summary>
        public bool Ready { get { return ready; } set { if (Connection != ConnectionType.None && value != ready) { ready = value; SendReadinessPacket(); } } }

        /// <summary>
        /// A preset index picks one of these eight group addresses, 0 to 7; both the create and
        /// join paths use port 56982.
        /// </summary>
        string[] addresses = new string[]
        {
            "224.64.32.8",
            "224.64.32.9",
            "224.64.32.10",
            "224.64.32.11",
            "224.64.32.12",
            "224.64.32.13",
            "224.64.32.14",
            "224.64.32.15"
        };

        public GameSession(MulticastClient client, Game game)
        {
            GameInfo = new Dictionary<string, string>();
            this.client = client;
            this.game = game;
            this.client.GroupMembershipChanged += client_GroupMembershipChanged;
            // Every public const field of this class is collected here, so each one must be a
            // string for the cast to succeed.
            requests = GetType().GetFields().Where(tp => tp.IsLiteral).Select(tp => (string)tp.GetValue(this)).ToArray();
            timerDownload = new XNATimer(game) { Interval = TimeSpan.FromMilliseconds(100) };
            timerDownload.Tick += timerDownload_Tick;

            timerCheckReadiness = new XNATimer(game) { Interval = TimeSpan.FromSeconds(15) };
            timerCheckReadiness.Tick += timerCheckReadiness_Tick;

            SyncRoot = new object();
            // This one packet is reused for every readiness send; only SenderID and Type are set
            // before each send.
            packet = new RawPacket(6);
        }

        void timerCheckReadiness_Tick(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Each tick asks for the first key not yet in GameInfo. If the same key is sent again more
        /// than 30 times in a row, failure is scheduled. First send sets repeated to 0, and the
        /// 32nd identical send makes it 31, about three seconds at 100 ms. Failure is scheduled
        /// again on each later tick until FireDownloadSuccess stops the timer. When every key is
        /// present, First throws and control falls through to the final schedule.
        /// </summary>
        void timerDownload_Tick(object sender, EventArgs e)
        {
            string request = null;
            try
            {
                request = requests.Where(itm => !GameInfo.ContainsKey(itm)).First();
                client.SendInfoRequest(request);
                if (lastSentRquest == request)
                {
                    repeated++;
                    if (repeated > 30)
                    {
                        WorkItemScheduler.Current.Schedule(new WorkItem1<bool>() { Callback = FireDownloadSuccess, Arg1 = false }, 0);
                    }
                }
                else
                    repeated = 0;
                lastSentRquest = request;

                return;
            }
            catch
            {
            }

            // request is still null only when First found no missing key, which reports success.
            // If SendInfoRequest threw, request is set and the result is false.
            WorkItemScheduler.Current.Schedule(new WorkItem1<bool>() { Callback = FireDownloadSuccess, Arg1 = request == null }, 0);
        }

        void FireDownloadSuccess(bool success)
        {
            // Stopping the timer first prevents further ticks from scheduling more reports.
            timerDownload.Stop();
            if (GameInfoDownloadSuccess != null)
                GameInfoDownloadSuccess(this, success);
        }

        /// <summary>
        /// Close drops the previous session's membership, settings and processors before the new
        /// settings are stored. The settings are in place before the request processor is attached
        /// and before the group is joined.
        /// </summary>
        public void CreateGameSession(int addressPreset, string clientName, string level, string playerCount, string gameType, string livesNumber, string levelTime, string fragLimit)
        {
            client.ClientName = clientName;
            Close();

            SetGameInfo(Level, level);
            SetGameInfo(PlayerCount, playerCount);
            SetGameInfo(GameType, gameType);
            SetGameInfo(LivesNumber, livesNumber);
            SetGameInfo(LevelTime, levelTime);
            SetGameInfo(FragLimit, fragLimit);
            client.AddPacketProcessor(ProcessInfoRequest);
            client.AddPacketProcessor(ProcessReadinessPacket);
            
            // Set before JoinGroup, so a membership change raised by the join is handled on the
            // Master path.
            Connection = ConnectionType.Master;
            client.JoinGroup(addresses[addressPreset], 56982);
        }

        public string GetAddress(int index)
        {
            return addresses[index];
        }

        /// <summary>
        /// Rejoining while already Slave skips Close, so received settings and the ready flag are
        /// kept. When the client is already in the club, a presence request goes out at once.
        /// </summary>
        public void JoinGameSession(int address, string clientName)
        {
            if (Connection != ConnectionType.Slave)
                Close();

            client.ClientName = clientName;
            client.AddUniquePacketProcessor(ProcessInfoResponse);
            client.AddUniquePacketProcessor(ProcessReadinessPacket);
            client.JoinGroup(addresses[address], 56982);
            if (client.InClub)
            {
                client.SendPresenceRequest();
            }
            Connection = ConnectionType.Slave;
        }

        public void SendReadinessPacket()
        {
            if (Connection != ConnectionType.None)
            {
                packet.SenderID = client.MyID;
                // Reads the field rather than the property, so answering a readiness request never
                // changes local state.
                packet.Type = ready ? PacketType.ReadinessReady : PacketType.ReadinessUnready;

                client.Send(packet);
            }
        }

        /// <summary>
        /// Timers stop before the group is left. ready is cleared through the field, so no unready
        /// packet is sent. Connection is already None at that point anyway.
        /// </summary>
        public void Close()
        {
            timerDownload.Stop();
            timerCheckReadiness.Stop();

            client.LeaveGroup();
            GameInfo.Clear();
            Connection = ConnectionType.None;
            Hold();
            ready = false;
        }

        /// <summary>
        /// Detaches every packet processor this class may have added, but keeps group membership
        /// and GameInfo.
        /// </summary>
        public void Hold()
        {
            client.RemovePacketProcessor(ProcessInfoResponse);
            client.RemovePacketProcessor(ProcessInfoRequest);
            client.RemovePacketProcessor(ProcessReadinessPacket);
        }

        /// <summary>
        /// On the Master path, the argument passed is the negation of the presence check. For
        /// example, with Presence.Count 1, success is false and FireCreateGameSessionSuccess
        /// receives true. With Count 2 it receives false, which closes the session.
        /// </summary>
        void client_GroupMembershipChanged(MulticastClient client, bool joined)
        {
            if (Connection == ConnectionType.Master)
            {
                if (joined)
                {
                    bool success = false;
                    // Presence is read under the client's own lock.
                    lock (client.SyncRoot)
                    {
                        success = joined && client.Presence.Count > 1;
                        WorkItemScheduler.Current.Schedule(new WorkItem1<bool>() { Arg1 = !success, Callback = FireCreateGameSessionSuccess}, 0);
                    }
                }
            }

            if (Connection == ConnectionType.Slave)
            {
                if (joined)
                {
                    // On the Slave path, joining starts the settings download and the readiness
                    // timer.
                    SendInfoRequests();
                    timerCheckReadiness.Start();
                }
            }
        }

        /// <summary>
        /// A false result closes the session before the event is raised; both outcomes raise
        /// CreateGameSessionSuccess.
        /// </summary>
        void FireCreateGameSessionSuccess(bool success)
        {
            if (!success)
            {
                Close();
            }
            else
            {
                timerCheckReadiness.Start();
            }

            if (CreateGameSessionSuccess != null)
                CreateGameSessionSuccess(this, success);
        }

        void SendInfoRequests()
        {
            // Each download start gets a fresh budget of 30 repeats.
            repeated = 0;
            timerDownload.Start();
        }

        /// <summary>
        /// This is the host-side handler. Its own echoed requests return true without a reply. The
        /// key text is read from offset 6. An unknown key makes the dictionary indexer throw, which
        /// is logged and returns false.
        /// </summary>
        bool ProcessInfoRequest(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.InfoRequest)
            {
                if (client.MyID == packet.SenderID) return true;
                string request = packet.GetText(6, packet.ContentSize);

                try
                {
                    string response = GameInfo[request];

                    client.SendInfoResponse(request, response);
                    Console.WriteLine("{0} -> {1}", request, response);

                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// The response is parsed here, but GameInfo is only updated later in InfoResponse, through
        /// the scheduler.
        /// </summary>
        bool ProcessInfoResponse(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.InfoResponse)
            {
                if (client.MyID == packet.SenderID) return true;

                InfoResponsePacket info = new InfoResponsePacket(packet.Data);

                WorkItemScheduler.Current.Schedule(new WorkItem1<InfoResponsePacket>() {Arg1 = info, Callback = InfoResponse}, 0);
                return true;
            }


            return false;
        }

        /// <summary>
        /// Storing the value means the next download tick moves on to the next missing key.
        /// </summary>
        void InfoResponse(InfoResponsePacket reponse)
        {
            string request = reponse.Request;

            SetGameInfo(request, reponse.Response);

            if (GameInfoChanged != null)
                GameInfoChanged(request);
        }

        /// <summary>
        /// Ready and Unready packets from any sender, including this client, are applied through
        /// ReadinessCallback. A ReadinessRequest from another member is answered with the local
        /// state. Any other type returns false.
        /// </summary>
        bool ProcessReadinessPacket(IMulticastPacket packet)
        {
            bool ready;

            switch (packet.Type)
            {
                case PacketType.ReadinessUnready:
                    ready = false;
                    break;
                case PacketType.ReadinessReady:
                    ready = true;
                    break;
                case PacketType.ReadinessRequest:
                    if(client.MyID != packet.SenderID)
                    {
                        SendReadinessPacket();
                    }
                    return true;
                default:
                    return false;
            }
            WorkItemScheduler.Current.Schedule(new WorkItem2<bool, byte>() {Callback = ReadinessCallback, Arg1 = ready, Arg2 = packet.SenderID}, 0);
            return true;
        }

        void ReadinessCallback(bool pready, byte id)
        {
            GroupMember member = client.GetMemberLocked(id);
            // ReadinessChanged is raised only when the member's flag actually changes.
            if (member.ReadyToPlay != pready)
            {
                member.ReadyToPlay = pready;

                if (ReadinessChanged != null)
                    ReadinessChanged(member);
            }

            // Only a ready packet can complete the set. With three present members all flagged
            // ready, GameSessionReady fires, and it fires again on each later Ready packet while
            // all stay ready.
            if (pready)
            {
                int allReady = client.Presence.Count(gm => gm.ReadyToPlay);

                if(allReady == client.Presence.Count && GameSessionReady != null)
                {
                    GameSessionReady(this);
                }
            }
        }

        /// <summary>
        /// Works as insert or overwrite, so a repeated response just replaces the stored value.
        /// </summary>
        void SetGameInfo(string req, string response)
        {
            if (GameInfo.ContainsKey(req))
                GameInfo[req] = response;
            else
                GameInfo.Add(req, response);
        }
    }
}
