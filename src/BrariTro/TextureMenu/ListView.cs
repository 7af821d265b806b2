using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Lines of text in a box, scrolled to show the selected one; the game fills it (lock the list view to change it).
    /// </summary>
    public class ListView : AMenuItem
    {
        [XmlIgnore]
        public List<string> Options { get; private set; } = new List<string>();
        [XmlIgnore]
        public int SelectedIndex { get; set; }

        internal override bool Selectable { get { return false; } }

        /// <summary>
        /// Moves the selection by count lines.
        /// </summary>
        public void TraverseItems(int count)
        {
            SelectedIndex = Math.Max(0, Math.Min(Options.Count - 1, SelectedIndex + count));
        }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            spriteBatch.Draw(MenuHelper.Fill, Bounds, MenuHelper.Tint(new Color(0, 0, 0, 128), color));
            MenuHelper.DrawBorder(spriteBatch, MenuHelper.Fill, Bounds, MenuHelper.Tint(TextColor, color), 1);
            float line = Font.LineSpacing * scale;
            int rows = (int)(Bounds.Height / line);
            lock (this)
            {
                int first = Math.Max(0, SelectedIndex - rows + 1);
                for (int i = first; i < Options.Count && i < first + rows; i++)
                {
                    spriteBatch.DrawString(Font, Options[i], new Vector2(Bounds.X + 4 * scale, Bounds.Y + (i - first) * line), 
                        MenuHelper.Tint(i == SelectedIndex ? Color.Yellow : TextColor, color), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                }
            }
        }
    }
}
