/*
 * Base of the menu items read from the menu XML: attributes give the item's name, text, flags,
 * rectangle, and the names of its font and colour. LoadContent turns those names into a loaded
 * font and a colour. Layout scales the rectangle to the screen into Bounds, and subclasses draw
 * inside Bounds, mostly through DrawText. Input reaches an item as Activate, Change or Click; here
 * Activate and Change do nothing, and Click calls Activate.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// An item of a menu: its place in the 800x480 menu space, its text and its font.
    /// </summary>
    public abstract class AMenuItem
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Text { get; set; }
        [XmlAttribute]
        public bool Visible { get; set; } = true;
        [XmlAttribute]
        public bool IsEnabled { get; set; } = true;
        [XmlAttribute]
        public int X { get; set; }
        [XmlAttribute]
        public int Y { get; set; }
        [XmlAttribute]
        public int Width { get; set; } = 300;
        [XmlAttribute]
        public int Height { get; set; } = 30;
        [XmlAttribute("Font")]
        public string FontName { get; set; } = @"fonts\Menu";
        [XmlAttribute("Color")]
        public string ColorName { get; set; }

        [XmlIgnore]
        public Color TextColor { get; set; } = Color.White;
        [XmlIgnore]
        public Rectangle Bounds { get; private set; }
        [XmlIgnore]
        public SpriteFont Font { get; private set; }

        /// <summary>
        /// Smaller of the two screen scales, set by Layout so text keeps its aspect ratio; it stays
        /// 1 until Layout runs.
        /// </summary>
        protected float scale = 1;

        /// <summary>
        /// Items that take no input (labels, images) are the menu's inactive items.
        /// </summary>
        internal virtual bool Selectable { get { return true; } }

        public virtual void LoadContent(ContentManager content)
        {
            Font = content.Load<SpriteFont>(FontName);
            // Without a Color attribute the item keeps white.
            if (ColorName != null)
            {
                TextColor = MenuHelper.ParseColor(ColorName);
            }
        }

        internal void Layout(Vector2 screenScale)
        {
            // For example, X 100, Y 50, Width 300 and Height 30 at screen scale (1.6, 1.5) give
            // Bounds at (160, 75), 480 wide and 45 high.
            Bounds = new Rectangle((int)(X * screenScale.X), (int)(Y * screenScale.Y), (int)(Width * screenScale.X), (int)(Height * screenScale.Y));
            scale = Math.Min(screenScale.X, screenScale.Y);
        }

        public abstract void Draw(SpriteBatch spriteBatch, Color color);

        /// <summary>
        /// Enter on the item.
        /// </summary>
        internal virtual void Activate(MenuManager manager)
        {
        }

        /// <summary>
        /// Left (-1) or right (1) on the item.
        /// </summary>
        internal virtual void Change(int direction)
        {
        }

        /// <summary>
        /// A click anywhere on the item counts as Enter unless a subclass overrides this.
        /// </summary>
        internal virtual void Click(MenuManager manager, Point position)
        {
            Activate(manager);
        }

        protected Color TextTint(Color color)
        {
            // A disabled item is drawn gray whatever its own colour, then tinted by the menu's
            // colour.
            return MenuHelper.Tint(IsEnabled ? TextColor : Color.Gray, color);
        }

        protected void DrawText(SpriteBatch spriteBatch, string text, float x, Color color)
        {
            // A null text draws nothing.
            if (text != null)
            {
                // Centres the scaled text height in Bounds: Bounds Y 75 and height 45 with text 20
                // high at scale 1.5 (30 high) give y = 75 + (45 - 30) / 2 = 82.5.
                float y = Bounds.Y + (Bounds.Height - Font.MeasureString(text).Y * scale) / 2;
                spriteBatch.DrawString(Font, text, new Vector2(x, y), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
        }
    }
}
