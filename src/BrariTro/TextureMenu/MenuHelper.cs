/*
 * Shared drawing helpers for the menus: a 1x1 texture from CreateFillTexture that is stretched
 * into solid rectangles, borders drawn as four such strips, and colour parsing and tinting.
 * GraphicsDevice must be set before CreateFillTexture runs, and Fill must be assigned before any
 * item draws with it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Fill textures, borders and colours for the menus.
    /// </summary>
    public static class MenuHelper
    {
        internal static GraphicsDevice GraphicsDevice;
        internal static Texture2D Fill;

        public static Texture2D CreateFillTexture(Color color)
        {
            Texture2D texture = new Texture2D(GraphicsDevice, 1, 1);
            texture.SetData(new Color[] { color });
            return texture;
        }

        public static void DrawBorder(SpriteBatch spriteBatch, Texture2D texture, Rectangle border, Color color, int thickness)
        {
            // Four strips inside the rectangle, drawn top, bottom, left, right; the corners are
            // drawn twice.
            spriteBatch.Draw(texture, new Rectangle(border.X, border.Y, border.Width, thickness), color);
            spriteBatch.Draw(texture, new Rectangle(border.X, border.Bottom - thickness, border.Width, thickness), color);
            spriteBatch.Draw(texture, new Rectangle(border.X, border.Y, thickness, border.Height), color);
            spriteBatch.Draw(texture, new Rectangle(border.Right - thickness, border.Y, thickness, border.Height), color);
        }

        /// <summary>
        /// A colour by its name ("Yellow") or as "R,G,B,A".
        /// </summary>
        internal static Color ParseColor(string name)
        {
            if (!name.Contains(","))
            {
                // Looks the name up as a static property of Color, such as Color.Yellow.
                return (Color)typeof(Color).GetProperty(name).GetValue(null, null);
            }
            string[] c = name.Split(',');
            // Four comma-separated integers in R, G, B, A order; for example, "255,0,0,255" gives
            // opaque red.
            return new Color(int.Parse(c[0]), int.Parse(c[1]), int.Parse(c[2]), int.Parse(c[3]));
        }

        internal static Color Tint(Color color, Color tint)
        {
            // Multiplies channel by channel, so a white colour takes on the tint exactly, and a
            // tint with alpha 0.5 halves every channel, alpha included.
            return new Color(color.ToVector4() * tint.ToVector4());
        }
    }
}
