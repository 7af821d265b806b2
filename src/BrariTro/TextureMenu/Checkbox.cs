/*
 * A menu checkbox. Activate, reached by Enter or through the base Click, flips IsChecked and then
 * raises CheckedChanged. Draw shows the box texture in a square as high as Bounds, fills its
 * middle in black when the box is ticked, and draws the text to the right.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A box with its text, ticked and unticked by Enter or a click.
    /// </summary>
    public class Checkbox : AMenuItem
    {
        [XmlAttribute]
        public bool IsChecked { get; set; }
        [XmlAttribute]
        public string Texture { get; set; } = @"menu\checkbox";

        /// <summary>
        /// Raised when the user changes IsChecked (not when the code sets it).
        /// </summary>
        public event Action<Checkbox> CheckedChanged;

        Texture2D texture;

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            texture = content.Load<Texture2D>(Texture);
        }

        internal override void Activate(MenuManager manager)
        {
            IsChecked = !IsChecked;
            if (CheckedChanged != null)
            {
                CheckedChanged(this);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            // The box is a square at the left of Bounds, with the item's height as its side.
            Rectangle box = new Rectangle(Bounds.X, Bounds.Y, Bounds.Height, Bounds.Height);
            spriteBatch.Draw(texture, box, color);
            if (IsChecked)
            {
                // Shrinking each edge by a quarter of the side leaves roughly the middle half: a
                // side of 45 gives Inflate(-11, -11), an inner square 23 wide.
                box.Inflate(-box.Width / 4, -box.Height / 4);
                spriteBatch.Draw(MenuHelper.Fill, box, MenuHelper.Tint(Color.Black, color));
            }
            // The text starts 0.3 box widths past the box's right edge.
            DrawText(spriteBatch, Text, Bounds.X + Bounds.Height * 1.3f, TextTint(color));
        }
    }
}
