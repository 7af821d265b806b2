/*
 * Draws the on-screen touch controller over the game, highlighting each virtual button while the
 * TouchController reports it pressed. It draws one of two layouts. In arrow mode it draws four
 * direction pads, two round action buttons and two diagonal up-left/up-right pads. Otherwise it
 * draws a framed thumbstick plus the two action circles. Textures are loaded in the constructor;
 * the sprite batch, border texture and border rectangle are built in Initialize, which XNA runs
 * before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.TextureMenu;

namespace CyviTia.XNA.RemoteController
{
    public class TouchGamePadDisplay : DrawableGameComponent
    {
        /// <summary>
        /// The same circle texture serves the attack and defend slots and every shape in thumbstick
        /// mode.
        /// </summary>
        Texture2D circle;
        protected SpriteBatch spriteBatch;
        protected Texture2D[] controllerTextures;
        protected TouchController controller;
        protected string[] labels;
        protected Texture2D[] extraTextures;

        /// <summary>
        /// Textura bordării display-ului.
        /// </summary>
        public Texture2D BorderTexture { get; protected set; }

        /// <summary>
        /// Regiunile în care se vor deseana butoanele virtuale.
        /// </summary>
        public Rectangle[] Regions { get; protected set; }

        /// <summary>
        /// Culorile butoanelor virtuale.
        /// </summary>
        public Color[] ButtonColors { get; protected set; }

        /// <summary>
        /// Culoarea folosită în momentul în care butonul este apăsat.
        /// </summary>
        public Color HighlightColor { get; protected set; }

        public TouchGamePadDisplay(Game game, ContentManager content, TouchController controller)
            : base(game)
        {
            Regions = controller.Regions;
            this.controller = controller;

            // FromNonPremultiplied with alpha 80 of 255 keeps the buttons translucent; the
            // highlight colour uses a slightly higher alpha of 100.
            Color upDownButtonColor = Color.FromNonPremultiplied(214, 0, 0, 80);
            Color leftRightButtonColor = Color.FromNonPremultiplied(0, 107, 214, 80);
            Color flyButtonColor = Color.FromNonPremultiplied(128, 214, 0, 80);
            HighlightColor = Color.FromNonPremultiplied(255, 138, 20, 100);

            labels = new string[]
            {
                "Up", "Left", "Down", "Right", "ATK", "DEF"
            };

            // The eight colours line up by index. Entries 0-3 are the four direction pads, all
            // using the left/right colour. Entry 4 is attack (up/down colour) and entry 5 is
            // defend (fly colour). Entries 6 and 7 are the diagonal pads, which Draw reaches as
            // Regions.Length and Regions.Length + 1 when there are six regions.
            ButtonColors = new Color[]
            {
                leftRightButtonColor, leftRightButtonColor, leftRightButtonColor, leftRightButtonColor, upDownButtonColor,
                flyButtonColor, leftRightButtonColor, leftRightButtonColor // ultimele 2 sunt folosite la up-left respectiv right
            };

            circle = content.Load<Texture2D>(@"controller\touch_circle");

            // Texture order must match the region and state order: Up, Left, Down, Right, Attack,
            // Defend.
            controllerTextures = new Texture2D[]
            {
                content.Load<Texture2D>(@"controller\touch_up"), 
                content.Load<Texture2D>(@"controller\touch_left"),
                content.Load<Texture2D>(@"controller\touch_down"),
                content.Load<Texture2D>(@"controller\touch_right"),
                circle, // Attack
                circle  // Defend
            };
            extraTextures = new Texture2D[] {
                content.Load<Texture2D>(@"controller\touch_upleft"),
                content.Load<Texture2D>(@"controller\touch_upright")
            };
        }

        public override void Initialize()
        {
            base.Initialize();

            Color borderColor = new Color(50, 65, 160, 120);
            BorderTexture = MenuHelper.CreateFillTexture(borderColor);

            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The frame is the default thumbstick area grown by 5 pixels on every side, e.g. a
            // 100x100 area at (20,300) becomes 110x110 at (15,295).
            border = new Rectangle(
                controller.ThumbstickDefault.X - 5, 
                controller.ThumbstickDefault.Y - 5,
                controller.ThumbstickDefault.Width + 10,
                controller.ThumbstickDefault.Height + 10);
        }
        protected Rectangle border;
        
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin();

            var state = controller.GetState();
            if (controller.UseArrows)
            {
                // Draw uses Regions.Length as the bound for controllerTextures, state and
                // ButtonColors alike, so all four must have at least that many entries.
                for (int i = 0; i < Regions.Length; i++)
                    spriteBatch.Draw(controllerTextures[i], Regions[i], state[i] ? HighlightColor : ButtonColors[i]);

                // The diagonal pads are not separate inputs. Up-left lights only when state 0 (Up)
                // and state 1 (Left) are both pressed, and up-right when Up and state 3 (Right)
                // are both pressed.
                spriteBatch.Draw(extraTextures[0], controller.UpLeftRegion, state[0] && state[1] ? HighlightColor : ButtonColors[Regions.Length]);
                spriteBatch.Draw(extraTextures[1], controller.UpRightRegion, state[0] && state[3] ? HighlightColor : ButtonColors[Regions.Length + 1]);
            }
            else
            {
                // The frame around the thumbstick's default area is drawn 4 pixels thick in white.
                MenuHelper.DrawBorder(spriteBatch, BorderTexture, border, Color.White, 4);

                // The thumbstick circle reuses the Left pad's colour at index 1 and lights from
                // ThumbstickHit rather than from the state array.
                spriteBatch.Draw(circle, controller.Thumbstick, controller.ThumbstickHit ? HighlightColor : ButtonColors[1]);
                spriteBatch.Draw(circle, controller.Attack, state[4] ? HighlightColor : ButtonColors[4]);
                spriteBatch.Draw(circle, controller.Defence, state[5] ? HighlightColor : ButtonColors[5]);
            }
            spriteBatch.End();
        }
    }
}
