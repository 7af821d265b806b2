/*
 * Inline lists cycle through options with left and right. InlineList keeps the selected index
 * together with a copy of the last applied one: LoadContent and SettingsApplied record the current
 * index, and Revert restores it, so unapplied changes can be undone. Each change wraps around the
 * options and runs the item's action through the current menu manager. InlineStringList draws its
 * label and the chosen string between arrows, and InlineTextureList draws the chosen preset's
 * preview between arrow characters.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.Episode1.Configuration;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A list whose selection counts once the game has applied it.
    /// </summary>
    public interface IInlineList
    {
        /// <summary>
        /// Implementers record their current selection as the applied one.
        /// </summary>
        void SettingsApplied();
    }

    /// <summary>
    /// Options shown one at a time, changed with left and right (or a click on either half).
    /// Back from its menu returns it to the option last applied.
    /// </summary>
    public abstract class InlineList : AMenuItem, IInlineList
    {
        [XmlAttribute]
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Called after each change by the user.
        /// </summary>
        public MenuItemAction Action { get; set; }

        /// <summary>
        /// Index that Revert returns SelectedIndex to; set on load and on each SettingsApplied.
        /// </summary>
        int appliedIndex;

        protected abstract int Count { get; }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            appliedIndex = SelectedIndex;
        }

        public void SettingsApplied()
        {
            appliedIndex = SelectedIndex;
        }

        internal void Revert()
        {
            SelectedIndex = appliedIndex;
        }

        internal override void Change(int direction)
        {
            // An empty list keeps its index and runs no action.
            if (Count > 0)
            {
                // Adding Count keeps the sum non-negative before the modulo: with 3 options, index
                // 0 and left give (0 - 1 + 3) % 3 = 2, and index 2 and right give 0.
                SelectedIndex = (SelectedIndex + direction + Count) % Count;
                if (Action != null)
                {
                    // Goes through MenuManager.Current because Change receives no manager.
                    MenuManager.Current.Invoke(Action);
                }
            }
        }

        internal override void Activate(MenuManager manager)
        {
            // Enter steps to the next option, wrapping after the last.
            Change(1);
        }

        internal override void Click(MenuManager manager, Point position)
        {
            // A click on the left half of Bounds steps back; a click anywhere else steps forward.
            Change(position.X < Bounds.Center.X ? -1 : 1);
        }
    }

    public class InlineStringList : InlineList
    {
        [XmlElement("Option")]
        public List<string> Options { get; set; } = new List<string>();

        [XmlIgnore]
        public string SelectedValue
        {
            get { return Options[SelectedIndex]; }
            set
            {
                // A value that is not among the options leaves the selection unchanged.
                int index = Options.IndexOf(value);
                if (index >= 0)
                {
                    SelectedIndex = index;
                }
            }
        }

        protected override int Count { get { return Options.Count; } }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            DrawText(spriteBatch, Text, Bounds.X, TextTint(color));
            string value = "< " + SelectedValue + " >";
            // With a label, the value is centred in the right half of Bounds; without one, it is
            // centred in the whole width.
            float left = Text == null ? Bounds.X : Bounds.Center.X;
            // For example, Bounds from 160 to 640 with a label gives left 400, so a value 100 wide
            // starts at 400 + (240 - 100) / 2 = 470.
            DrawText(spriteBatch, value, left + (Bounds.Right - left - Font.MeasureString(value).X * scale) / 2, TextTint(color));
        }
    }

    /// <summary>
    /// Presets shown by their preview textures.
    /// </summary>
    public class InlineTextureList : InlineList
    {
        [XmlIgnore]
        public List<ModelPreset> Options { get; set; } = new List<ModelPreset>();

        [XmlIgnore]
        public ModelPreset SelectedValue
        {
            get { return Options[SelectedIndex]; }
            set
            {
                int index = Options.IndexOf(value);
                if (index >= 0)
                {
                    SelectedIndex = index;
                }
            }
        }

        protected override int Count { get { return Options.Count; } }

        public override void Draw(SpriteBatch spriteBatch, Color color)
        {
            // With no presets, only the arrows are drawn.
            if (Count > 0)
            {
                Rectangle preview = Bounds;
                // The preview is narrowed by 20 scaled units on each side, leaving room for the
                // arrows.
                preview.Inflate(-(int)(20 * scale), 0);
                spriteBatch.Draw(SelectedValue.Preview, preview, IsEnabled ? color : MenuHelper.Tint(Color.Gray, color));
            }
            DrawText(spriteBatch, "<", Bounds.X, TextTint(color));
            // The right arrow is placed so that it ends at the right edge of Bounds.
            DrawText(spriteBatch, ">", Bounds.Right - Font.MeasureString(">").X * scale, TextTint(color));
        }
    }
}
