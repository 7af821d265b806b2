using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// The public method that a menu item calls: Target "Game" (the game) or "Manager" (the menu manager);
    /// Argument is the method's one string argument, if it takes one.
    /// </summary>
    public class MenuItemAction
    {
        [XmlAttribute]
        public string Method { get; set; }
        [XmlAttribute]
        public string Target { get; set; }
        [XmlAttribute]
        public string Argument { get; set; }
    }

    /// <summary>
    /// A line of text that calls its action.
    /// </summary>
    public class MenuItem : AMenuItem
    {
        public MenuItemAction Action { get; set; }

        internal override void Activate(MenuManager manager)
        {
            manager.Invoke(Action);
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            DrawText(spriteBatch, Text, Bounds.X, TextTint(color));
        }
    }

    /// <summary>
    /// A menu item drawn on a texture.
    /// </summary>
    public class Button : MenuItem
    {
        [XmlAttribute]
        public string Texture { get; set; } = @"menu\button";

        Texture2D texture;

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            texture = content.Load<Texture2D>(Texture);
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            spriteBatch.Draw(texture, Bounds, color);
            DrawText(spriteBatch, Text, Bounds.Center.X - Font.MeasureString(Text).X * scale / 2, TextTint(color));
        }
    }
}
