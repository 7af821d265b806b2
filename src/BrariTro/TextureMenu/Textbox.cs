/*
 * A one-line text field. Text starts empty; Type appends each character that the font can draw and
 * removes the last character on backspace. Draw shows the text over the box texture, inset from
 * its left edge.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A line of text that the user types while the box is selected.
    /// </summary>
    public class Textbox : AMenuItem
    {
        [XmlAttribute]
        public string Texture { get; set; } = @"menu\textbox";

        Texture2D texture;

        public Textbox()
        {
            // Starting from an empty string lets Type read Length and append without a null check.
            Text = string.Empty;
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            texture = content.Load<Texture2D>(Texture);
        }

        /// <summary>
        /// A typed character; backspace deletes the last one.
        /// </summary>
        internal void Type(char character)
        {
            if (character == '\b')
            {
                if (Text.Length > 0)
                {
                    Text = Text.Substring(0, Text.Length - 1);
                }
            }
            else if (Font.Characters.Contains(character))
            {
                // Only characters that the font contains are appended; any other character is
                // dropped.
                Text += character;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            spriteBatch.Draw(texture, Bounds, color);
            // Inset 6 menu units from the left edge, scaled like the text.
            DrawText(spriteBatch, Text, Bounds.X + 6 * scale, TextTint(color));
        }
    }
}
