using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics.Contacts;
using BrariTro.Episode1.Components.Physics;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.HUDElements;
using ExternalClasses.Animations;

namespace BrariTro.Episode1.Components
{
    /// <summary>
    /// A fighter of a match: its physics body, its animation, its statistics and
    /// the pop-up text over it. Its ActionsController moves it.
    /// </summary>
    public class PlayableCharacter : DrawableGameComponent
    {
        public GameBrariTro game;
        public string Name;
        public bool IsLocal;
        public byte SessionID;
        public ModelPreset preset;

        /// <summary>
        /// The way it faces: 1 left, -1 right.
        /// </summary>
        public float Direction = -1;

        /// <summary>
        /// True while it is invisible (power-up); FadeOut runs from 1 (seen) to 0 (unseen).
        /// </summary>
        public bool Fade;
        public float FadeOut = 1f;

        public CharacterPhysics CharPhysx;
        public MultiAnimationPlayer AnimPlayer;
        public ActionsController Actions;
        public List<Contact> contacts = new List<Contact>();
        public PlayerStats Statistics;
        public PlayableCharacter LastContactWith;
        public PopUpText PopUp;

        public event Action<PlayableCharacter> Killed;
        public event Action<PlayableCharacter> Respawned;

        /// <summary>
        /// Raised on the punched fighter: (punched, by).
        /// </summary>
        public event Action<PlayableCharacter, PlayableCharacter> GotPunch;

        /// <summary>
        /// Raised on the punching fighter: (by, punched or null when the fist hit something else).
        /// </summary>
        public event Action<PlayableCharacter, PlayableCharacter> GavePunch;

        int respawnSequence, stateSequence;

        public PlayableCharacter(GameBrariTro game, Vector2 position, string name, string presetName)
            : this(game, position, name, presetName, true)
        {
        }

        public PlayableCharacter(GameBrariTro game, Vector2 position, string name, string presetName, bool isLocal)
            : base(game)
        {
            this.game = game;
            Name = name;
            IsLocal = isLocal;
            preset = game.ModelPresets[presetName];
            AnimPlayer = new MultiAnimationPlayer(game.AnimData);
            AnimPlayer.StartTake("Idle");
            CharPhysx = new CharacterPhysics(this);
            CharPhysx.Init();
            CharPhysx.SetPosition(position, 0);
            PopUp = new PopUpText(game.Content.Load<SpriteFont>(@"fonts\Small"));
            Statistics = new PlayerStats(this);
        }

        /// <summary>
        /// Position of its physics body.
        /// </summary>
        public Vector2 Position
        {
            get { return CharPhysx.GetPosition(); }
        }

        /// <summary>
        /// Model to world: facing its direction at its physics position.
        /// </summary>
        public Matrix CharacterMatrix
        {
            get
            {
                Vector2 position = Position;
                return Matrix.CreateScale(CharPhysx.Scale) * Matrix.CreateRotationY(Direction > 0 ? MathHelper.Pi : 0) *
                    CharPhysx.DrawOffset * Matrix.CreateRotationZ(CharPhysx.Torso.Rotation) *
                    Matrix.CreateTranslation(position.X, position.Y, 0);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // the game sets Actions just after adding the character
            if (Actions != null)
            {
                Actions.Update(gameTime);
            }
            AnimPlayer.Update(gameTime.ElapsedGameTime);
            CharPhysx.Update();

            float fading = (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            FadeOut = MathHelper.Clamp(FadeOut + (Fade ? -fading : fading), 0f, 1f);
            PopUp.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (FadeOut > 0f)
            {
                SkinnedEffect effect = game.CharacterModelEffect;
                effect.SetBoneTransforms(AnimPlayer.GetSkinTransforms());
                effect.World = CharacterMatrix;
                effect.View = game.ViewMatrix;
                effect.Projection = game.ProjectionMatrix;
                effect.Alpha = FadeOut;
                GraphicsDevice.BlendState = FadeOut < 1f ? BlendState.AlphaBlend : BlendState.Opaque;
                GraphicsDevice.DepthStencilState = FadeOut < 1f ? DepthStencilState.DepthRead : DepthStencilState.Default;
                foreach (ModelMesh mesh in game.CharacterModel.Meshes)
                {
                    mesh.Draw();
                }
            }
            if (PopUp.Text.Length > 0)
            {
                Vector3 above = GraphicsDevice.Viewport.Project(new Vector3(Position.X, Position.Y + 0.55f, 0),
                    game.ProjectionMatrix, game.ViewMatrix, Matrix.Identity);
                PopUp.Draw(game.SpriteBatch, new Vector2(above.X, above.Y));
            }
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Puts the fighter back into the level at the position.
        /// </summary>
        public void Respawn(Vector2 position)
        {
            CharPhysx.SetPosition(position, 0);
            contacts.Clear();
            CharPhysx.Motor.Contacts.Clear();
            LastContactWith = null;
            if (Respawned != null)
            {
                Respawned(this);
            }
        }

        /// <summary>
        /// Shows the fighter and its bodies take part in the physics again.
        /// </summary>
        public void Enable()
        {
            Visible = true;
            CharPhysx.Torso.Enabled = true;
            CharPhysx.Motor.MotorWheel.Enabled = true;
        }

        /// <summary>
        /// Takes the dead fighter's bodies out of the physics and tells the listeners.
        /// </summary>
        public void FireKilled()
        {
            CharPhysx.Torso.Enabled = false;
            CharPhysx.Motor.MotorWheel.Enabled = false;
            CharPhysx.RFist.Sensor.Enabled = false;
            CharPhysx.LFist.Sensor.Enabled = false;
            if (Killed != null)
            {
                Killed(this);
            }
        }

        public void FireGotPunch(PlayableCharacter by)
        {
            if (GotPunch != null)
            {
                GotPunch(this, by);
            }
        }

        public void FireGavePunch(PlayableCharacter to)
        {
            if (GavePunch != null)
            {
                GavePunch(this, to);
            }
        }

        /// <summary>
        /// Network game: the fighter's owner says where it respawns after it was killed.
        /// </summary>
        public void NextRespawn(Vector2 position, PlayableCharacter killedBy, int sequence)
        {
            if (sequence <= respawnSequence)
            {
                return;
            }
            respawnSequence = sequence;
            if (!Statistics.Dead)
            {
                game.GameManager.Kill(Statistics, killedBy);
            }
            Statistics.NextRespawn = position;
        }

        /// <summary>
        /// Network game: the fighter's owner says where it is and which way it faces
        /// (direction 1 right, -1 left, as its packet's type says).
        /// </summary>
        public void SetState(Vector2 position, float direction, int sequence)
        {
            if (sequence <= stateSequence)
            {
                return;
            }
            stateSequence = sequence;
            CharPhysx.SetPosition(ref position);
            Direction = -direction;
        }
    }
}
