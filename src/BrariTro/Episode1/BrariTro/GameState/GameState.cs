/*
 * Runs the match rules for a round. PlayerStats holds each player's counters and respawn timer.
 * RespawnPoint keeps a physics sensor that tracks which players stand on a spawn spot. On every
 * Update, GameStateManager advances the clock (counting down with spoken numbers in timed games,
 * counting up otherwise), ticks respawn timers, kills players who fall below the fluid surface,
 * refreshes each player's power-up icon, re-ranks players and checks the end condition for the
 * game type. Kill updates both victim and killer, announces kill streaks and picks the victim's
 * next spawn at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Levels;
using BrariTro.Episode1.HUDElements;
using BrariTro.TextureMenu;
using BrariTro.Episode1.Configuration;
using ExternalClasses.Sounds;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework.Media;

namespace BrariTro.Episode1.Components
{
    using BrariTro.Episode1.Controller.AI;

    /// <summary>
    /// Holds the game statistics of one player.
    /// </summary>
    public class PlayerStats:INotifyPropertyChanged
    {
        /// <summary>
        /// Lives is overwritten with the match's starting lives by GameStateManager. Position is a
        /// 1-based rank written by Compare, and by Kill when a player is eliminated.
        /// </summary>
        public int Lives;
        public int Kills;
        public int Deaths;
        public int Position;
        public int KillStreak;
        public int BestKillStreak;
        public bool Eliminated=false;

        /// <summary>
        /// Starting Dead with a zero respawn time makes the manager's first Update respawn the
        /// player at once.
        /// </summary>
        public bool Dead=true;
        public double RespawnTime=0;
        public Vector2 NextRespawn;
        public PlayableCharacter Character;

        /// <summary>
        /// set Starting Positon
        /// </summary>
        public PlayerStats(PlayableCharacter owner)
        {
            this.Position = 1;
            this.Dead = true;
            this.RespawnTime = 0;
            this.KillStreak = 0;
            Character = owner;
            // The first spawn therefore happens where the character already stands; later spawns
            // come from ChooseRespawn.
            NextRespawn = Character.Position;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers may pack several names into one string separated by ';' (Kill sends
        /// "Lives;Deaths"); handlers receive it unsplit.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
    /// <summary>
    /// Represents known respawn locations.
    /// </summary>
    public class RespawnPoint
    {
        /// <summary>
        /// For tracking the contacts on body.
        /// </summary>
        public Body Sensor;

        /// <summary>
        /// Store all contacts on this body.
        /// </summary>
        public List<Contact> Contacts;

        /// <summary>
        /// Respawn position.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// If true there is no Patient_0 at this respawn.
        /// </summary>
        public bool Free = true;

        /// <summary>
        /// Creates a RespawnPoint at given position.
        /// </summary>
        public RespawnPoint(GameBrariTro game, Vector2 position)
        {
            Contacts = new List<Contact>();
            // The sensor is a circle of radius 0.5 and density 1 tagged "respawn". Being static
            // and a sensor, it reports overlaps without pushing bodies.
            Sensor = BodyFactory.CreateCircle(game.PhysicsWorld, 0.5f, 1f, "respawn");
            Sensor.SetTransform(position, 0f);
            Sensor.BodyType = BodyType.Static;
            Sensor.IsSensor = true;
            Sensor.OnCollision += SensorOnCollision;
            Sensor.OnSeparation += SensorOnSeparation;
            Sensor.Enabled = true;
            Position = position;
        }

        /// <summary>
        /// Respawn sensor collision
        /// </summary>
        public bool SensorOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // Only circle fixtures count as occupants, and bodies tagged "powerup" or "fist" are
            // ignored. Returning true in every case never blocks anything, since the body is a
            // sensor.
            if (f2.ShapeType == ShapeType.Circle) // contact with other players ?
            {
                if (f2.Body.UserData != null)
                    if (f2.Body.UserData as string == "powerup" || 
                        f2.Body.UserData as string == "fist")
                        return true;

                // maintain the list
                Contacts.Add(contact);
                Free = false;
            }
            return true;
        }

        /// <summary>
        /// Respawn sensor lose collision
        /// </summary>
        public void SensorOnSeparation(Fixture f1, Fixture f2)
        {
            // Removes the first stored contact matching the fixture pair in either order, then
            // returns at once so the foreach stops after the list changes. The point becomes Free
            // again when the last contact leaves. A separation from an ignored fixture matches
            // nothing and changes nothing.
            foreach (var c in Contacts)
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Contacts.Remove(c);
                    if (Contacts.Count <= 0) Free = true;
                    return;
                }
        }

    }

    /// <summary>
    /// Appends machanics for this game type
    /// </summary>
    public class GameStateManager : GameComponent
    {
        /// <summary>
        /// Filled in the order of game.characters.Values. Update, Respawn and Kill(int) index it as
        /// player 0 to PlayerCount-1.
        /// </summary>
        public List<PlayerStats> Statistics;
        public PositionFactors PositionFactor;
        private TimeSpan remainingTime;
        private GameBrariTro game;
        private GameType type;
        public int MaxKills;
        /// <summary>
        /// The next countdown number to announce. It runs 5 down to 0 and ends at -1 once "0" has
        /// played.
        /// </summary>
        private int cntdn=5;
        private bool CountDown;
        private PseudoRandom rnd;
        private ModelPreset powerUpTextures;
        private Song chucknorris;

        public bool GameOver { get; private set; }
        public bool FirstBlood = false;
        public bool cntd;

        /// <summary>
        /// Update changes the time through this property so the HUD text follows. Under 30 seconds
        /// in a countdown, 12.345 s shows as "12.3"; otherwise 95 s shows as "01:35". The
        /// constructor writes the field directly, leaving the HUD alone.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return remainingTime; }
            set 
            {
                remainingTime = value;
                if (CountDown)
                {
                    if (remainingTime < TimeSpan.FromSeconds(30))
                        game.Hud.Time = String.Format("{0:00}.{1:0}", remainingTime.Seconds, remainingTime.Milliseconds / 100);
                    else
                        game.Hud.Time = String.Format("{0:00}:{1:00}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
                }
                else
                    game.Hud.Time = String.Format("{0:00}:{1:00}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
            }
        }

        List<RespawnPoint> RespawnPoints;

        /// <summary>
        /// Se creaza depe cele din joc.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="type">Tipul de joc.</param>
        /// <param name="positionFactor">În depedenţă de FRAGS, LIVES.</param>
        /// <param name="time">Limita de timp pentru un joc.</param>
        /// <param name="maxKills">Limita de frag-uri pentrujocul acestui tip.</param>
        /// <param name="initLives">Numărul de vieţi.</param>
        public GameStateManager(GameBrariTro game, GameType type, PositionFactors positionFactor, TimeSpan time, int maxKills, int InitLives) : base(game)
        {
            this.game = game;
            this.type = type;
            this.PositionFactor = positionFactor;
            RespawnPoints = new List<RespawnPoint>();
            // One RespawnPoint, and thus one sensor body in the physics world, is created per
            // configured respawn position.
            for (int i = 0; i < game.ActualLevel.Config.Respawns.Count; i++)
            {
                RespawnPoints.Add(new RespawnPoint(game, game.ActualLevel.Config.Respawns[i]));
            }
            Statistics = new List<PlayerStats>();
            rnd = new PseudoRandom();

            // The list holds each character's own Statistics object, so rank and counter changes
            // made here show on the character.
            foreach (PlayableCharacter character in game.characters.Values)
            {
                Statistics.Add(character.Statistics);
                character.Statistics.Lives = InitLives;
            }


            // Timed games count down from time. Frag and lives games count up from zero. In frag
            // games a maxKills of zero or less falls back to 10.
            if (this.type == GameType.Time)
            {
                CountDown = true;
                remainingTime = time;
            }
            else
            {
                remainingTime = new TimeSpan(0, 0, 0);
                if (this.type == GameType.Frags)
                {
                    if (maxKills > 0)
                        MaxKills = maxKills; 
                    else
                        MaxKills = 10;
                }
            }
            
            chucknorris = this.game.Content.Load<Song>(@"Music\wtrts");
            powerUpTextures = this.game.ModelPresets["PowerUps"];
            
                // Plays the opening "Prepare" cue and sets the countdown announcer to its first
                // number.
                this.game.SoundPlayer.PlaySoundEffect("Prepare", Vector2.Zero);
                cntdn = 5;
        }

        /// <summary>
        /// Updates stats: deaths, times and respawn.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (CountDown)
            {
                RemainingTime -= gameTime.ElapsedGameTime;
                // Number n plays once remaining time drops to n + 0.9 seconds; cntdn gates each
                // step so it fires only once. Because the checks run in order, one long frame that
                // falls from 6.0 to 3.5 seconds plays "5", "4" and "3" together.
                if (remainingTime.TotalSeconds <= 5.90 && cntdn == 5)
                {
                    game.SoundPlayer.PlaySoundEffect("5", Vector2.Zero);
                    cntdn--;
                }
                if (remainingTime.TotalSeconds <= 4.90 && cntdn == 4)
                {
                    game.SoundPlayer.PlaySoundEffect("4", Vector2.Zero);
                    cntdn--;
                }
                if (remainingTime.TotalSeconds <= 3.90 && cntdn == 3)
                {
                    game.SoundPlayer.PlaySoundEffect("3", Vector2.Zero);
                    cntdn--;
                }
                if (remainingTime.TotalSeconds <= 2.90 && cntdn == 2)
                {
                    game.SoundPlayer.PlaySoundEffect("2", Vector2.Zero);
                    cntdn--;
                }
                if (remainingTime.TotalSeconds <= 1.90 && cntdn == 1)
                {
                    game.SoundPlayer.PlaySoundEffect("1", Vector2.Zero);
                    cntdn--;
                }
                if (remainingTime.TotalSeconds <= 0.90 && cntdn == 0)
                {
                    game.SoundPlayer.PlaySoundEffect("0", Vector2.Zero);
                    cntdn--;
                }

                // At zero the match ends and the method returns before any per-player processing
                // or base update.
                if (remainingTime <= TimeSpan.FromSeconds(0))
                {
                    GameOver = true;
                    this.game.EndGame();
                    return;
                }
            }
            else
                RemainingTime += gameTime.ElapsedGameTime;

            // Set by any fluid death this frame, so ranks are recomputed once after the loop
            // rather than per kill.
            bool killed = false;
            for(int i=0;i<game.PlayerCount;i++)
            {
                if (!Statistics[i].Eliminated)
                {
                    if (Statistics[i].Dead)
                    {
                        // Kill sets the timer to 2 seconds. Each frame subtracts the elapsed time
                        // and clamps a negative result to zero; zero triggers the respawn in the
                        // same pass. With a 0.5 s remainder and a 0.6 s frame, the timer goes
                        // -0.1, then 0, then respawns.
                        if (Statistics[i].RespawnTime > 0)
                        {
                            Statistics[i].RespawnTime -= gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        if (Statistics[i].RespawnTime < 0)
                        {
                            Statistics[i].RespawnTime = 0;
                        }
                        if (Statistics[i].RespawnTime == 0)
                        {
                            Respawn(i);
                        }
                    }
                    else //Only if player is live could be kill
                    {
                        // A living character below the fluid's configured Y is killed and credited
                        // to its last contact. The first such death in the match also plays
                        // "FirstBlood".
                        if (Statistics[i].Character.Position.Y < game.ActualLevel.Fluid.Config.Position.Y)
                        {
                            Kill(i);
                            this.game.SoundPlayer.PlaySoundEffect("Splash", Statistics[i].Character.Position);
                            if (!FirstBlood)
                            {
                                FirstBlood = true;
                                this.game.SoundPlayer.PlaySoundEffect("FirstBlood", Vector2.Zero);
                            }
                            killed = true;
                        }
                    }
                    // The HUD icon is picked by using the current PowerUpEffect enum value as an
                    // index into the "PowerUps" preset textures.
                    game.Hud.PowerupImages[i].Texture = powerUpTextures.Textures[(int)Statistics[i].Character.Actions.Status.PowerUpEffect].Texture;
                }
            }
            if(killed)
                Compare();
            TestEnd();
            base.Update(gameTime);
        }
        
        public GameType getGameType()
        {
            return type;
        }

        /// <summary>
        /// Respawn the i-th player
        /// </summary>
        /// <param name="i">Index of respawned player</param>
        void Respawn(int i)
        {
            // The player spawns at the position chosen when they died and is then enabled.
            Statistics[i].Character.Respawn(Statistics[i].NextRespawn);
            Statistics[i].Dead = false;
            Statistics[i].Character.Enable();
        }

        /// <summary>
        /// Kill the i-th player
        /// </summary>
        /// <param name="i">Index of killed player</param>
        public void Kill(int i)
        {
            // Credits the death to the character's LastContactWith, which may be null.
            Kill(Statistics[i], Statistics[i].Character.LastContactWith);
        }

        /// <summary>
        /// Kill the player with this stats
        /// </summary>
        /// <param name="killedBy">Who kill this one</param>
        public void Kill(PlayerStats stats, PlayableCharacter killedBy)
        {
            // The victim is hidden and marked dead, and its streak resets. Deaths and Lives change
            // together, and one notification carries both names.
            stats.Character.Visible = false;
            stats.Dead = true;
            stats.KillStreak = 0;
            stats.Deaths++;
            stats.Lives--;
            stats.FirePropertyChanged("Lives;Deaths");
            // force stop current taskes
            stats.Character.AnimPlayer.StopTake("Crouch_in");
            stats.Character.AnimPlayer.StopTake("Jump_in");
            stats.Character.AnimPlayer.StopTake("Get_Hit_Bottom");
            stats.Character.CharPhysx.StandUp();
            stats.Character.AnimPlayer.StartTake("Idle");
          
            // In lives games, an eliminated player ranks by total players minus those already out.
            // With 4 players and one already out, this player gets 3; the first one out gets 4.
            if (type == GameType.Lives && stats.Lives <= 0)
            {
                stats.Eliminated = true;
                int elimplayer = 0;
                for (int i = 0; i < Statistics.Count; i++)
                    if (Statistics[i].Eliminated && Statistics[i] != stats)
                        elimplayer++;
                stats.Position = Statistics.Count - elimplayer;
            }
            
            // Eliminated players get a timer too, but Update skips eliminated entries, so they
            // never respawn.
            stats.RespawnTime = 2;
            // A null killer means a fall with no recorded contact: the victim loses a life but
            // nobody scores.
            if (killedBy != null) //If killedBy is null then player falls from map
            {
                killedBy.Statistics.Kills++;
                killedBy.Statistics.KillStreak++;
                
                killedBy.Statistics.FirePropertyChanged("Kills;Streak");

                CheckKillStreak(killedBy.Statistics);
            }
               
            //Chose respawn now for less expenssives runtime :).
            stats.NextRespawn = ChooseRespawn();
            //Fire character killed event
            stats.Character.FireKilled();
        }

        /// <summary>
        /// This methot provide chosing the
        /// respawn at random.
        /// </summary>
        Vector2 ChooseRespawn()
        {
            // GetInt32(count) returns the absolute remainder of a random int, i.e. 0 to count-1.
            // With no respawn points the remainder by zero throws, and the catch falls back to the
            // origin. RespawnPoint.Free is not consulted.
            Vector2 result;
            try
            {
                int rspId = rnd.GetInt32(RespawnPoints.Count);
                result = RespawnPoints[rspId].Position;
            }
            catch (Exception)
            {
                result = new Vector2(0, 0);
            }
            return result;
        }

        /// <summary>
        /// Check for killStreak and play sound/popUp for it
        /// </summary>
        /// <param name="stats">Player stats</param>
        public void CheckKillStreak(PlayerStats stats)
        {
            // The best streak is recorded before the invisibility check, so invisible players
            // still keep their record but get no sound or popup.
            if (stats.BestKillStreak < stats.KillStreak)
                stats.BestKillStreak = stats.KillStreak;

            if (stats.Character.Actions.Status.PowerUpEffect == PowerUpType.Invisibility)
                return;

            // Streaks 2 to 7 each play a sound and show a popup. Streak 8 interrupts the music
            // with the song loaded in the constructor. Above 8 the popup shows the streak minus 7,
            // e.g. streak 10 shows a trailing 3. Streak 1 does nothing.
            switch (stats.KillStreak)
            {
                case 2:
                    this.game.SoundPlayer.PlaySoundEffect("DoubleKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("DOUBLE KILL");
                    break;
                case 3:
                    this.game.SoundPlayer.PlaySoundEffect("TripleKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("TRIPPLE KILL", Color.DarkBlue);
                    break;
                case 4:
                    this.game.SoundPlayer.PlaySoundEffect("MultiKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("MULTI KILL", Color.Violet);
                    break;
                case 5:
                    this.game.SoundPlayer.PlaySoundEffect("UltraKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("ULTRA KILL", Color.DarkGoldenrod);
                    break;
                case 6:
                    this.game.SoundPlayer.PlaySoundEffect("MonsterKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("MONSTER KILL", Color.Orange);
                    break;
                case 7:
                    this.game.SoundPlayer.PlaySoundEffect("Rampage", stats.Character.Position);
                    stats.Character.PopUp.SetText("RAMPAGE", Color.OrangeRed);
                    break;
                case 8:
                    MusicPlayer.InterruptWithThisSong(chucknorris);
                    stats.Character.PopUp.SetText("CHUCK NORRIS KILL", Color.Red);
                    break;
                case 1:
                    break;
                default:
                    stats.Character.PopUp.SetText("CHUCK NORRIS KILL " + (stats.KillStreak - 7), Color.Red);
                    break;
            }
        }

        /// <summary>
        /// Sortăm rezultatele pentru a pozipiona juctorii
        /// </summary>
        public void Compare()
        {

            // Dense ranking by kills. Distinct counts are sorted descending, and each player gets
            // the 1-based place of their count. Kills 5, 3, 5, 1 give distinct [5, 3, 1] and
            // positions 1, 2, 1, 3.
            if (PositionFactor == PositionFactors.Kills)
            {
                List<int> nrKills = new List<int>();
                for (int i = 0; i < Statistics.Count; i++)
                    if (!nrKills.Contains(Statistics[i].Kills))
                        nrKills.Add(Statistics[i].Kills);
                nrKills.Sort();
                nrKills.Reverse();
                
                for (int i = 0; i < nrKills.Count; i++)
                {
                    for (int j = 0; j < Statistics.Count; j++)
                    {
                        if (Statistics[j].Kills == nrKills[i])
                            Statistics[j].Position = (i + 1);
                    }
                }
            }
            else
            {
                // Same dense ranking by lives, but eliminated players are left out and keep the
                // position Kill gave them.
                List<int> nrLives = new List<int>();
                for (int i = 0; i < Statistics.Count; i++)
                    if (!nrLives.Contains(Statistics[i].Lives) && !Statistics[i].Eliminated)
                        nrLives.Add(Statistics[i].Lives);
                nrLives.Sort();
                nrLives.Reverse();
                
                for (int i = 0; i < nrLives.Count; i++)
                {
                    for (int j = 0; j < Statistics.Count; j++)
                    {
                        if (Statistics[j].Lives == nrLives[i] && !Statistics[j].Eliminated)
                            Statistics[j].Position = (i+1);
                    }
                }
            }
        }

        /// <summary>
        /// Test dacă s-a njuns la limita de frag-uri sau e un singur juctor
        /// rămas în viaţă .
        /// </summary>
        public void TestEnd()
        {
            // In frag games, the first player at or past MaxKills triggers a final ranking and
            // ends the match. The break keeps EndGame from running again for a second qualifying
            // player.
            if (type == GameType.Frags)
            {
                for (int i = 0; i < Statistics.Count; i++)
                    if (Statistics[i].Kills >= MaxKills)
                    {
                        Compare();
                        GameOver = true;
                        game.EndGame();
                        break;
                    }
            }
            else
                if (type == GameType.Lives)
                {
                    // In lives games, the match ends once at most one player is not eliminated.
                    // Timed games end only from the countdown in Update.
                    int c = Statistics.Count;
                    for (int i = 0; i < Statistics.Count; i++)
                        if (Statistics[i].Eliminated)
                            c--;
                    if (c <= 1)
                    {
                        GameOver = true;
                        this.game.EndGame();
                    }
                }
        }

    }
}
