/*
 * Draws its text at the left of Bounds in its own colour, tinted by the menu's colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Text that takes no input.
    /// </summary>
    public class Label : AMenuItem
    {
        internal override bool Selectable { get { return false; } }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            DrawText(spriteBatch, Text, Bounds.X, MenuHelper.Tint(TextColor, color));
        }
    }
}
