/*
 * Runs two MulticastClient instances, Alpha and Beta, inside the test process on one group and
 * port. It waits on their state while stepping the game, so its updates keep running. The tests
 * cover presence and messages, a GameStatePacket's layout, GameSession's create, join and ready
 * steps, a remote gamepad byte, the ping log, and a log upload to a LogReceiver process started
 * with dotnet. xUnit builds a new instance for each test and calls Dispose after it, so both
 * clients leave the group and the next test starts alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Controller.Net;
using BrariTro.TextureMenu;
using CyviTia.Phone.Net;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The network on loopback (BRARITRO_NET_INTERFACE=127.0.0.1), on a group of its own (the last of GameSession's).
    /// </summary>
    [Collection("Game")]
    public class NetworkTests : IDisposable
    {
        const string Group = "224.64.32.15";
        const int GroupIndex = 7;

        GameFixture fixture;
        MulticastClient a, b;

        public NetworkTests(GameFixture fixture)
        {
            this.fixture = fixture;
            a = new MulticastClient(null) { ClientName = "Alpha" };
            b = new MulticastClient(null) { ClientName = "Beta" };
        }

        public void Dispose()
        {
            a.LeaveGroup();
            b.LeaveGroup();
        }

        void WaitFor(Func<bool> condition)
        {
            // Polls the condition, stepping one frame and sleeping 5 ms between checks. After 10
            // seconds it fails with "timed out" instead of hanging on a lost packet.
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                fixture.Step(1);
                Thread.Sleep(5);
            }
        }

        void JoinBoth()
        {
            // Alpha must be in the club before Beta joins. The join is complete only when Beta is
            // in and Alpha counts two members present.
            a.JoinGroup(Group, 56982);
            WaitFor(() => a.InClub);
            b.JoinGroup(Group, 56982);
            WaitFor(() => b.InClub && a.Presence.Count == 2);
        }

        [Fact]
        public void MembersSeeEachOtherAndTheirMessages()
        {
            string received = null;
            // Handles only Message packets and returns true for them. It builds "sender name:
            // text", reading ContentSize bytes of text from the end of the header.
            b.AddPacketProcessor(packet =>
            {
                if (packet.Type != PacketType.Message)
                    return false;
                received = b.GetSender(packet).Name + ": " + packet.GetText(RawPacket.HeaderLength, packet.ContentSize);
                return true;
            });
            JoinBoth();

            Assert.NotEqual(a.MyID, b.MyID);
            // Beta's presence list must show both names, Alpha first.
            Assert.Equal(new[] { "Alpha", "Beta" }, b.Presence.Select(m => m.Name));
            a.SendMessage("hello");
            WaitFor(() => received != null);
            Assert.Equal("Alpha: hello", received);

            // Once Beta leaves, Alpha's presence shrinks to itself alone.
            b.LeaveGroup();
            WaitFor(() => a.Presence.Count == 1);
            Assert.Equal(a.MyID, a.Presence.Single().ID);
        }

        [Fact]
        public void GameStatePacketKeepsTypeAndSequenceApart()
        {
            // A GameState packet from sender 3 with a size of 20. Every field is set before any is
            // read back, so writing Sequence or KilledBy must not change Type or the packet's own
            // type, sender and content size of 14. The distinct bytes of 0x01020304 make any shift
            // or overlap show.
            GameStatePacket state = new GameStatePacket() { Packet = new RawPacket(PacketType.GameState, 3, 20) };
            state.Type = GameStatePacketType.NextCharacterRespawn;
            state.Sequence = 0x01020304;
            state.KilledBy = 2;

            Assert.Equal(GameStatePacketType.NextCharacterRespawn, state.Type);
            Assert.Equal(0x01020304, state.Packet.GetInt32((int)GamepadPacketOffset.Sequence));
            Assert.Equal(PacketType.GameState, state.Packet.Type);
            Assert.Equal(3, state.Packet.SenderID);
            Assert.Equal(14, state.Packet.ContentSize);
        }

        [Fact]
        public void JoinerDownloadsTheSettingsAndBothGetReady()
        {
            // Both sessions share the same game. Nullable flags tell "not raised yet" apart from
            // "raised with false".
            GameSession master = new GameSession(a, fixture.Game);
            GameSession slave = new GameSession(b, fixture.Game);
            bool? created = null, downloaded = null;
            bool masterReady = false, slaveReady = false;
            master.CreateGameSessionSuccess += (s, success) => created = success;
            slave.GameInfoDownloadSuccess += (s, success) => downloaded = success;
            master.GameSessionReady += s => masterReady = true;
            slave.GameSessionReady += s => slaveReady = true;

            // Beta must download what Alpha created, checked here by the level and by FragLimit
            // "10".
            master.CreateGameSession(GroupIndex, "Alpha", "Level2", "2", "Frag limit", "5", "3", "10");
            WaitFor(() => created != null);
            Assert.True(created);
            slave.JoinGameSession(GroupIndex, "Beta");
            WaitFor(() => downloaded != null);
            Assert.True(downloaded);
            Assert.Equal("Level2", slave.GameInfo[GameSession.Level]);
            Assert.Equal("10", slave.GameInfo[GameSession.FragLimit]);

            // GameSessionReady must be raised on both sides only after both set Ready.
            master.Ready = true;
            slave.Ready = true;
            WaitFor(() => masterReady && slaveReady);
            master.Close();
            slave.Close();
        }

        [Fact]
        public void PhoneButtonsReachTheRemoteGamepad()
        {
            JoinBoth();
            // The receiver listens on Alpha while Beta sends a ControllerState packet with 5 bytes
            // after the header. It carries data byte 0x21 and sequence 1.
            RemoteGamepadReceiver receiver = new RemoteGamepadReceiver(a);
            RawPacket packet = new RawPacket(PacketType.ControllerState, b.MyID, RawPacket.HeaderLength + 5);
            packet.Data[(int)GamepadPacketOffset.Data] = 0x21;
            packet.SetInt32(1, (int)GamepadPacketOffset.Sequence);
            b.Send(packet);

            WaitFor(() =>
            {
                // Update runs inside the wait, because GetState reads what the receiver has taken
                // in on its updates.
                receiver.Update();
                return receiver.GetState(b.MyID).ConvertToByte() == 0x21;
            });
            receiver.Dispose();
        }

        [Fact]
        public void PingTestLogsTheAnswers()
        {
            JoinBoth();
            // Alpha answers pings. Any earlier log is deleted, so the wait below can only see this
            // run's log.
            a.AddUniquePacketProcessor(a.ProcessPing);
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(MulticastClient.PingLog))
                store.DeleteFile(MulticastClient.PingLog);

            b.PingTest();
            string log = null;
            // Waits until the log mentions "answers". It must then name Alpha by its ID and show
            // 10 answers.
            WaitFor(() => (log = ReadLog(store)) != null && log.Contains("answers"));
            Assert.Contains(a.MyID + ". Alpha: ", log);
            Assert.Contains("10 answers", log);
        }

        [Fact]
        public void UploadedLogReachesTheLogReceiver()
        {
            // Starts LogReceiver on this group with a fresh temporary folder for what it receives.
            // Its standard input and output are redirected so the test can read its lines and
            // close its input.
            string folder = Directory.CreateTempSubdirectory("logreceiver").FullName;
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "LogReceiver.dll"), "--group", Group, "--folder", folder })
                info.ArgumentList.Add(arg);
            using (Process receiver = Process.Start(info))
            {
                try
                {
                    // The receiver's first line must contain "joined" before the game joins group
                    // index 7. The Leave item showing is taken as the sign that the game has
                    // joined.
                    Assert.Contains("joined", ReadLine(receiver));
                    (MenuManager.Current.Displayables["listChooseGroup"] as InlineStringList).SelectedIndex = GroupIndex;
                    fixture.Game.FindRemoteGamepad();
                    WaitFor(() => MenuManager.Current.Displayables["menuItemLeave"].Visible);

                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(MulticastClient.PingLog))
                        store.DeleteFile(MulticastClient.PingLog);
                    fixture.Game.PingTest();
                    string log = null;
                    WaitFor(() => (log = ReadLog(store)) != null && log.Contains("answers"));
                    // The log is uploaded only after the ping test has written its answers. The
                    // receiver must then print a line starting with "received", and the one file
                    // in its folder must match the log byte for byte.
                    fixture.Game.UploadLog();

                    Assert.StartsWith("received", ReadLine(receiver));
                    MemoryStream sent = new MemoryStream();
                    using (Stream stream = store.OpenFile(MulticastClient.PingLog, FileMode.Open, FileAccess.Read))
                        stream.CopyTo(sent);
                    Assert.Equal(sent.ToArray(), File.ReadAllBytes(Directory.GetFiles(folder).Single()));
                }
                finally
                {
                    // Runs even after a failed check: the game leaves the group, the receiver's
                    // input is closed, it is killed after 5 seconds if it has not exited, and the
                    // folder is deleted.
                    fixture.Game.LeaveGroup();
                    receiver.StandardInput.Close();
                    if (!receiver.WaitForExit(5000))
                        receiver.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        static string ReadLine(Process process)
        {
            // Waits up to 10 seconds for one line, and fails with the receiver's dll path in the
            // message if none comes.
            Task<string> line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(TimeSpan.FromSeconds(10)), "no line from " + process.StartInfo.ArgumentList[0]);
            return line.Result;
        }

        /// <summary>
        /// Returns null while the log cannot be opened, which WaitFor treats as "not yet".
        /// </summary>
        static string ReadLog(IsolatedStorageFile store)
        {
            try
            {
                using (StreamReader reader = new StreamReader(store.OpenFile(MulticastClient.PingLog, FileMode.Open, FileAccess.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IsolatedStorageException)
            {
                return null;
            }
        }
    }
}
