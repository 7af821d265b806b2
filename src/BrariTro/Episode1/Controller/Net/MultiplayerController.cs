/*
 * A game component that keeps the local character in step with the other players over the
 * multicast client. The constructor builds a NetStats entry per player from game.players, hooks
 * the local character's kill and respawn events, prebuilds reusable outgoing packets and registers
 * two packet processors. Update sends the local position every second call and, while the
 * character is dead, respawn data every fourth call. Incoming controller and game-state packets
 * from known players become work items on WorkItemScheduler.Current at priority 0, and the
 * matching character is updated when they run. Removal of any present member ends the game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Actors;
using BrariTro.Episode1.Components;
using CyviTia.Phone.Net;
using BrariTro.Episode1.Levels;
using System.Collections.Specialized;
using BrariTro.Util;
using BrariTro.TextureMenu;

namespace BrariTro.Episode1.Controller.Net
{
    public class MultiplayerController : GameComponent
    {
        /// <summary>
        /// Keyed by the player ID, which incoming packets are matched against through SenderID.
        /// </summary>
        public Dictionary<byte, NetStats> Players { get { return players; } }

        MulticastClient client;
        GameBrariTro game;
        /// <summary>
        /// Set by the local character's Killed event and cleared by Respawned; while set, Update
        /// broadcasts respawn state.
        /// </summary>
        bool killed;
        PlayableCharacter localCharacter;
        Dictionary<byte, NetStats> players;
        GameSession session;
        int nextQueue;
        Queue<PowerUp>[] powerupBroadcast;
        /// <summary>
        /// Preallocated character-state work items; each one holds a reference back to this queue
        /// through Pool. Items are dequeued under a lock on the queue.
        /// </summary>
        volatile Queue<WorkItem3<Vector2, float, int>> workItemPool;
        /// <summary>
        /// Counts Update calls; its remainders space out the different sends.
        /// </summary>
        int queueCycles;
        /// <summary>
        /// Starts at 1 and increases on every game-state send of any kind, so receivers see one
        /// increasing sequence per sender.
        /// </summary>
        int gameStateSequenceSend;
        GameStatePacket packetPowerup, packetRespawn, packetCharState, tempPacket, packetStats;

        public MultiplayerController(GameBrariTro game, MulticastClient client, GameSession session)
            : base(game)
        {
            this.game = game;
            this.client = client;
            players = new Dictionary<byte, NetStats>();
            killed = false;
            // Pool size is 256 items per player, so 4 players give 1024.
            workItemPool = new Queue<WorkItem3<Vector2, float, int>>(128 * 2 * game.PlayerCount);

            for (int c = 0; c < 128 * 2 * game.PlayerCount; c++)
            {
                workItemPool.Enqueue(new WorkItem3<Vector2, float, int>() { Pool = workItemPool });
            }


            this.session = session;
            gameStateSequenceSend = 1;

            foreach (NetPlayer data in this.game.players.Values)
            {
                NetStats stats = new NetStats()
                {
                    Player = data,
                    Character = game.characters[data.Name],
                    LastSequence = 0,
                    ID = data.ID
                };
                players.Add(data.ID, stats);

                // Only the local character's events are hooked, and it becomes the source of every
                // outgoing state.
                if (stats.Character.IsLocal)
                {
                    localCharacter = stats.Character;
                    localCharacter.Killed += character_Killed;
                    localCharacter.Respawned += character_Respawned;
                    localCharacter.Statistics.PropertyChanged += Statistics_PropertyChanged;
                }
            }

            this.client.Presence.CollectionChanged += Presence_CollectionChanged;

            // Outgoing packets are built once and reused; each send rewrites only its changing
            // fields before calling client.Send.
            packetStats = new GameStatePacket()
            {
                Packet = new RawPacket(15)
                {
                    SenderID = client.MyID,
                    Type = PacketType.GameState
                },
                Type = GameStatePacketType.CharacterStatistics,
            };

            packetPowerup = new GameStatePacket()
            {
                Packet = new RawPacket(27)
                {
                    SenderID = client.MyID,
                    Type = PacketType.GameState
                },
                Type = GameStatePacketType.PowerupReset
            };
            packetPowerup.Packet.Type = PacketType.GameState;

            packetRespawn = new GameStatePacket() { Packet = new RawPacket() { SenderID = client.MyID, Type = PacketType.GameState }, Type = GameStatePacketType.NextCharacterRespawn };
            packetRespawn.Packet.Type = PacketType.GameState;

            packetCharState = new GameStatePacket() { Packet = new RawPacket() { SenderID = client.MyID } };
            packetCharState.Packet.ContentSize = 13;
            packetCharState.Packet.Type = PacketType.GameState;

            // Incoming game-state packets are read by assigning them to this wrapper. Every value
            // used from it is copied into a work item before the processor returns.
            tempPacket = new GameStatePacket();

            this.client.AddPacketProcessor(ProcessGameStatePacket);
            this.client.AddPacketProcessor(ProcessControllerStatePacket);
        }

        void Presence_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any removal ends the game. The callback unsubscribes this handler, ends the game and
            // shows a message, all under ScheduleSynchronized.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                WorkItem callback = new WorkItem() { Callback = () => 
                {
                    client.Presence.CollectionChanged -= Presence_CollectionChanged;
                    game.EndGame();
                    MenuManager.Current.ShowMessageBox("Some players left the game.", false);
                }};
                WorkItemScheduler.Current.ScheduleSynchronized(callback, 0);
            }
        }

        void Statistics_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        void PowerUp_Reset(PowerUp pup)
        {
            powerupBroadcast[0].Enqueue(pup);
        }

        void character_Respawned(PlayableCharacter character)
        {
            killed = false;
        }

        void character_Killed(PlayableCharacter victim)
        {
            killed = true;
        }

        /// <summary>
        /// Only ControllerState packets with at least 5 content bytes from a known player are
        /// accepted. The packet object itself is handed to that player's Update through the
        /// scheduler.
        /// </summary>
        bool ProcessControllerStatePacket(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.ControllerState && packet.ContentSize >= 5)
            {
                NetStats sender;
                if (!players.TryGetValue(packet.SenderID, out sender))
                {
                    return false;
                }

                WorkItem1<IMulticastPacket> callback = new WorkItem1<IMulticastPacket>()
                {
                    Arg1 = packet,
                    Callback = sender.Player.Update
                };
                WorkItemScheduler.Current.Schedule(callback, 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Packets from unknown senders return false. Respawn and character-state packets are
        /// skipped when the sender is this client. LastSequence is recorded for every game-state
        /// packet from a known sender, including PowerupReset and CharacterStatistics, which do
        /// nothing else.
        /// </summary>
        bool ProcessGameStatePacket(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.GameState)
            {
                NetStats stats;
                if (!players.TryGetValue(packet.SenderID, out stats))
                {
                    return false;
                }

                tempPacket.Packet = packet as RawPacket;
                int seq = tempPacket.Sequence;

                switch (tempPacket.Type)
                {
                    case GameStatePacketType.NextCharacterRespawn:
                        if (client.MyID != stats.ID)
                        {
                            // Any exception while building or scheduling the respawn item is
                            // swallowed, so that respawn update is dropped.
                            try
                            {
                                WorkItem3<Vector2, PlayableCharacter, int> item1 = new WorkItem3<Vector2, PlayableCharacter, int>()
                                {
                                    Callback = stats.Character.NextRespawn,
                                    Arg1 = tempPacket.CharacterRespawn,
                                    Arg3 = seq
                                };
                                // KilledBy 0 means no killer, and an ID not in players also yields
                                // null.
                                item1.Arg2 = tempPacket.KilledBy > 0 && players.ContainsKey(tempPacket.KilledBy) ? players[tempPacket.KilledBy].Character : null;
                                WorkItemScheduler.Current.ScheduleSynchronized(item1, 0);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        break;
                    case GameStatePacketType.CharacterStateL:
                    case GameStatePacketType.CharacterStateR:
                        if (stats.ID != client.MyID)
                        {
                            WorkItem3<Vector2, float, int> item2;
                            lock (workItemPool)
                                item2 = workItemPool.Dequeue();
                            item2.Arg1 = tempPacket.GetVector(GameStatePacket.ExtendedHeaderLength);
                            // L maps to -1 and R to 1. A sender whose Direction is -1 sends R, so
                            // the receiver gets 1.
                            item2.Arg2 = tempPacket.Type == GameStatePacketType.CharacterStateL ? -1 : 1;
                            item2.Arg3 = tempPacket.Sequence;
                            item2.Callback = stats.Character.SetState;

                            WorkItemScheduler.Current.ScheduleSynchronized(item2, 0);
                        }
                        break;
                    case GameStatePacketType.PowerupReset:
                        break;
                    case GameStatePacketType.CharacterStatistics:
                        break;
                }

                stats.LastSequence = seq;

                return true;
            }

            return false;
        }

        /// <summary>
        /// With queueCycles 0, 2, 4 … the position is sent. While killed, respawn data goes out on
        /// 3, 7, 11 …, so the two sends never share a call.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (killed && queueCycles % 4 == 3)
            {
                SendRewpawnState();
            }

            if (queueCycles % 2 == 0)
            {
                SendLocalCharacterState();
            }

            queueCycles++;
        }

        private void SendLocalCharacterState()
        {
            if (localCharacter.Direction == -1f) packetCharState.Type = GameStatePacketType.CharacterStateR;
            else packetCharState.Type = GameStatePacketType.CharacterStateL;
            // X is written at the extended header and Y four bytes after it, the same layout that
            // GetVector reads on receipt.
            packetCharState.SetSingle(localCharacter.Position.X, GameStatePacket.ExtendedHeaderLength);
            packetCharState.SetSingle(localCharacter.Position.Y, GameStatePacket.ExtendedHeaderLength + 4);
            packetCharState.Sequence = gameStateSequenceSend++;
            client.Send(packetCharState.Packet);
        }

        private void SendPowerupState(PowerUp pup)
        {
            // The index and the statistics below are cast to byte, which keeps only the low 8
            // bits, so 300 would arrive as 44.
            packetPowerup.PowerUpID = (byte)pup.Index;
            packetPowerup.NextPowerUpType = pup.NextType;
            packetPowerup.NextPowerUpTime = pup.TimeToVisible;
            packetPowerup.Sequence = gameStateSequenceSend++;
            client.Send(packetPowerup.Packet);
        }

        private void SendStatistics()
        {
            packetStats.Stats_Deaths = (byte)localCharacter.Statistics.Deaths;
            packetStats.Stats_Kills = (byte)localCharacter.Statistics.Kills;
            packetStats.Stats_KillStreak = (byte)localCharacter.Statistics.KillStreak;
            packetStats.Stats_Lives = (byte)localCharacter.Statistics.Lives;
            client.Send(packetStats.Packet);
        }

        /// <summary>
        /// Sends the next respawn point and the killer's SessionID, or 0 when there was no last
        /// contact. Receivers read 0 as no killer.
        /// </summary>
        private void SendRewpawnState()
        {
            packetRespawn.CharacterRespawn = localCharacter.Statistics.NextRespawn;

            if (localCharacter.LastContactWith != null)
            {
                packetRespawn.KilledBy = localCharacter.LastContactWith.SessionID;
            }
            else
            {
                packetRespawn.KilledBy = 0;
            }

            packetRespawn.Sequence = gameStateSequenceSend++;

            client.Send(packetRespawn.Packet);
        }

        /// <summary>
        /// Detaches both packet processors and the presence handler, then empties the work item
        /// pool and the player table.
        /// </summary>
        public void Dispose()
        {
            client.RemovePacketProcessor(ProcessControllerStatePacket);
            client.RemovePacketProcessor(ProcessGameStatePacket);
            client.Presence.CollectionChanged -= Presence_CollectionChanged;
            workItemPool.Clear();
            players.Clear();
        }
    }
}
