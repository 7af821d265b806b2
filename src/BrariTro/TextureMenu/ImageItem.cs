/*
 * Two items that take no input. ImageItem stretches its texture over Bounds, and ColorRectangle
 * fills Bounds with the item's colour. Both return false from Selectable, so Menu places them
 * among its inactive items.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A texture that takes no input; the game may change its texture.
    /// </summary>
    public class ImageItem : AMenuItem
    {
        [XmlAttribute("Texture")]
        public string TextureName { get; set; }

        [XmlIgnore]
        public Texture2D Texture { get; set; }

        internal override bool Selectable { get { return false; } }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            // Without a Texture attribute nothing loads, and Draw skips the item until the game
            // sets Texture.
            if (TextureName != null)
            {
                Texture = content.Load<Texture2D>(TextureName);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            if (Texture != null)
            {
                spriteBatch.Draw(Texture, Bounds, color);
            }
        }
    }

    /// <summary>
    /// A rectangle filled with its colour.
    /// </summary>
    public class ColorRectangle : AMenuItem
    {
        internal override bool Selectable { get { return false; } }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            // The one-pixel fill is stretched over Bounds in TextColor, which the Color attribute
            // sets.
            spriteBatch.Draw(MenuHelper.Fill, Bounds, MenuHelper.Tint(TextColor, color));
        }
    }
}
