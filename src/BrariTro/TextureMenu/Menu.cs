/*
 * A menu screen read from XML, whose item elements of several types land in one list in document
 * order. Initialize fills in missing positions and splits the items into selectable and inactive
 * lists; it must run before anything reads MenuItems. LoadContent loads the background, the title
 * font and each item's content, and Layout scales the menu's bounds and every item to the screen.
 * The selection is an index into MenuItems that Move, Select and OnActivated keep on a visible,
 * enabled item. Draw paints the background, the title, the inactive items and then the selectable
 * ones, framing the selected item in yellow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A screen of items: the selectable MenuItems, taken in their order by up and down, and the InactiveItems.
    /// </summary>
    public class Menu
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public string Background { get; set; }
        /// <summary>
        /// The menu is read from this file of the isolated storage (Defaults.Deploy puts it there).
        /// </summary>
        [XmlAttribute]
        public string File { get; set; }
        /// <summary>
        /// The item that Escape activates (else Escape goes back).
        /// </summary>
        [XmlAttribute]
        public string BackItem { get; set; }
        [XmlAttribute]
        public int X { get; set; }
        [XmlAttribute]
        public int Y { get; set; }
        [XmlAttribute]
        public int Width { get; set; } = 800;
        [XmlAttribute]
        public int Height { get; set; } = 480;

        /// <summary>
        /// Each element name maps to an item type, so one list holds every kind of item in document
        /// order.
        /// </summary>
        [XmlElement("MenuItem", typeof(MenuItem))]
        [XmlElement("Button", typeof(Button))]
        [XmlElement("Label", typeof(Label))]
        [XmlElement("Textbox", typeof(Textbox))]
        [XmlElement("Checkbox", typeof(Checkbox))]
        [XmlElement("InlineStringList", typeof(InlineStringList))]
        [XmlElement("InlineTextureList", typeof(InlineTextureList))]
        [XmlElement("ListView", typeof(ListView))]
        [XmlElement("ImageItem", typeof(ImageItem))]
        [XmlElement("ColorRectangle", typeof(ColorRectangle))]
        public List<AMenuItem> Items { get; set; } = new List<AMenuItem>();

        [XmlIgnore]
        public List<AMenuItem> MenuItems { get; private set; }
        [XmlIgnore]
        public List<AMenuItem> InactiveItems { get; private set; }
        /// <summary>
        /// Index into MenuItems; -1, or any value out of range, means nothing is selected.
        /// </summary>
        [XmlIgnore]
        public int SelectedItem { get; set; }
        [XmlIgnore]
        public bool ContentLoaded { get; private set; }

        public event EventHandler MenuActivated;
        public event EventHandler MenuDeactivated;
        /// <summary>
        /// Raised with the item that the selection leaves.
        /// </summary>
        public event Action<AMenuItem> MenuItemDeactivated;

        Texture2D background;
        SpriteFont titleFont;
        Rectangle bounds;
        /// <summary>
        /// Smaller of the two screen scales, used to size and place the title.
        /// </summary>
        float scale;

        /// <summary>
        /// Sorts the items; an item without Y goes under the one before it (at its X when it has none).
        /// </summary>
        internal void Initialize()
        {
            // Starts at 1 because the first item has no predecessor; each item uses its
            // predecessor's position, which has already been filled in.
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Y == 0)
                {
                    // For example, after an item at Y 100 with Height 30, the next item goes at Y
                    // 136, leaving a gap of 6.
                    Items[i].Y = Items[i - 1].Y + Items[i - 1].Height + 6;
                    // An X set in the XML is kept; only a zero X takes the predecessor's X.
                    Items[i].X = Items[i].X == 0 ? Items[i - 1].X : Items[i].X;
                }
            }
            // Both lists keep the order of Items, so up and down follow the document order.
            MenuItems = Items.Where(item => item.Selectable).ToList();
            InactiveItems = Items.Where(item => !item.Selectable).ToList();
        }

        public void LoadContent(ContentManager content)
        {
            if (Background != null)
            {
                background = content.Load<Texture2D>(Background);
            }
            titleFont = content.Load<SpriteFont>(@"fonts\Big");
            foreach (AMenuItem item in Items)
            {
                item.LoadContent(content);
            }
            ContentLoaded = true;
        }

        internal void Layout(Vector2 screenScale)
        {
            bounds = new Rectangle((int)(X * screenScale.X), (int)(Y * screenScale.Y), (int)(Width * screenScale.X), (int)(Height * screenScale.Y));
            scale = Math.Min(screenScale.X, screenScale.Y);
            foreach (AMenuItem item in Items)
            {
                item.Layout(screenScale);
            }
        }

        internal AMenuItem Selected
        {
            // Returns null instead of throwing for -1 or any index outside MenuItems.
            get { return SelectedItem >= 0 && SelectedItem < MenuItems.Count ? MenuItems[SelectedItem] : null; }
        }

        internal bool CanSelect(int index)
        {
            // Hidden or disabled items cannot take the selection.
            return index >= 0 && index < MenuItems.Count && MenuItems[index].Visible && MenuItems[index].IsEnabled;
        }

        internal void Select(int index)
        {
            // Selecting the current index again raises no event; the event receives the item being
            // left, read before SelectedItem changes.
            if (index != SelectedItem && MenuItemDeactivated != null && Selected != null)
            {
                MenuItemDeactivated(Selected);
            }
            SelectedItem = index;
        }

        /// <summary>
        /// Selects the next item up (-1) or down (1) that is visible and enabled.
        /// </summary>
        internal void Move(int direction)
        {
            // Walks one step at a time and stops at either end without wrapping; if no item
            // qualifies, the selection stays where it was.
            for (int i = SelectedItem + direction; i >= 0 && i < MenuItems.Count; i += direction)
            {
                if (CanSelect(i))
                {
                    Select(i);
                    return;
                }
            }
        }

        internal void OnActivated()
        {
            if (MenuActivated != null)
            {
                MenuActivated(this, EventArgs.Empty);
            }
            // If the kept selection is no longer usable, the search restarts from -1, so Move(1)
            // lands on the first visible, enabled item or leaves -1 when there is none; no
            // deactivation event is raised.
            if (!CanSelect(SelectedItem))
            {
                SelectedItem = -1;
                Move(1);
            }
        }

        internal void OnDeactivated()
        {
            if (MenuDeactivated != null)
            {
                MenuDeactivated(this, EventArgs.Empty);
            }
        }

        public void Draw(SpriteBatch spriteBatch, Color color)
        {
            if (background != null)
            {
                spriteBatch.Draw(background, bounds, color);
            }
            if (Title != null)
            {
                // The title offset scales with the screen, like the items.
                spriteBatch.DrawString(titleFont, Title, new Vector2(bounds.X + 40 * scale, bounds.Y + 10 * scale), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
            // Inactive items are drawn first, so selectable items and the selection frame lie on
            // top of them.
            foreach (AMenuItem item in InactiveItems)
            {
                if (item.Visible)
                {
                    item.Draw(spriteBatch, color);
                }
            }
            for (int i = 0; i < MenuItems.Count; i++)
            {
                if (MenuItems[i].Visible)
                {
                    MenuItems[i].Draw(spriteBatch, color);
                    if (i == SelectedItem)
                    {
                        // A 2-pixel frame drawn just inside the selected item's Bounds.
                        MenuHelper.DrawBorder(spriteBatch, MenuHelper.Fill, MenuItems[i].Bounds, MenuHelper.Tint(Color.Yellow, color), 2);
                    }
                }
            }
        }
    }
}
