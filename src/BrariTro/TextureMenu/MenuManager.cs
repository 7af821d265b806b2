/*
 * Reads the menus from an XML file and runs one of them, with an optional popup over it, on
 * keyboard, mouse and typed text. Load must run first: it sets the game, graphics device and
 * sprite batch, builds the Menus and Displayables lookups, lays the menus out and sets Current.
 * Each Update works on the popup if one shows, else on the current menu: it repairs the selection,
 * lets the mouse select and click, then lets one key act. Text typed between frames reaches a
 * selected Textbox. SetMenu, NextMenu and Back keep a stack of menus to return to. Item actions
 * are called by name through Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// The menus of the game, read from an XML file: shows one of them (and a popup over it), drives it with
    /// keyboard and mouse, and calls the actions of its items.
    /// </summary>
    [XmlRoot("MenuManager")]
    public class MenuManager : IDisposable
    {
        /// <summary>
        /// Size the menus are laid out for. Resized scales them by back buffer over this size; for
        /// example, 1280x720 gives (1.6, 1.5).
        /// </summary>
        const float BaseWidth = 800, BaseHeight = 480;

        /// <summary>
        /// Set at the end of Load, so it holds the last loaded manager.
        /// </summary>
        public static MenuManager Current { get; private set; }

        /// <summary>
        /// The menu shown first.
        /// </summary>
        [XmlAttribute]
        public string StartMenu { get; set; }

        /// <summary>
        /// Filled by the serializer from the Menu elements; Load builds Menus from it.
        /// </summary>
        [XmlElement("Menu")]
        public List<Menu> MenuList { get; set; } = new List<Menu>();

        /// <summary>
        /// Keyed by menu name; Load throws on two menus with the same name, since it uses
        /// Dictionary.Add.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Menu> Menus { get; private set; }
        /// <summary>
        /// Every named item of every menu.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, AMenuItem> Displayables { get; private set; }
        /// <summary>
        /// Null until the first Update shows StartMenu; until then Draw draws nothing.
        /// </summary>
        [XmlIgnore]
        public string ActualMenu { get; private set; }

        public Menu this[string name]
        {
            // Throws KeyNotFoundException for an unknown name.
            get { return Menus[name]; }
        }

        Game game;
        GraphicsDevice graphicsDevice;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Names of the menus that Back returns to, the last one on top.
        /// </summary>
        Stack<string> history = new Stack<string>();
        /// <summary>
        /// Shown over the current menu; while set it takes all input.
        /// </summary>
        Menu popup;
        /// <summary>
        /// While true, Update lets no mouse or key act.
        /// </summary>
        bool modal;
        /// <summary>
        /// States of the frame before, so that a press counts only on the frame it begins.
        /// </summary>
        KeyboardState oldKeyboard;
        MouseState oldMouse;
        /// <summary>
        /// Characters typed since the last Update, filled by Window_TextInput.
        /// </summary>
        StringBuilder typed = new StringBuilder();

        public static void Load(string path, Game game, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, ContentManager content)
        {
            MenuManager manager;
            // TitleContainer opens the path relative to the game's folder.
            using (Stream stream = TitleContainer.OpenStream(path))
            {
                manager = (MenuManager)new XmlSerializer(typeof(MenuManager)).Deserialize(stream);
            }
            manager.game = game;
            manager.graphicsDevice = graphicsDevice;
            manager.spriteBatch = spriteBatch;
            MenuHelper.GraphicsDevice = graphicsDevice;
            // A shared white texture for boxes and the popup's dimming; Dispose frees it.
            MenuHelper.Fill = MenuHelper.CreateFillTexture(Color.White);

            manager.Menus = new Dictionary<string, Menu>();
            manager.Displayables = new Dictionary<string, AMenuItem>();
            foreach (Menu listed in manager.MenuList)
            {
                Menu menu = listed;
                // A menu with a File is replaced by the menu read from that file in isolated
                // storage.
                if (menu.File != null)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForDomain())
                    using (Stream stream = storage.OpenFile(menu.File, FileMode.Open, FileAccess.Read))
                    {
                        menu = (Menu)new XmlSerializer(typeof(Menu)).Deserialize(stream);
                    }
                }
                // Each menu is initialised and loaded before it is looked up by name.
                menu.Initialize();
                menu.LoadContent(content);
                manager.Menus.Add(menu.Name, menu);
                // Unnamed items are not added; two items with the same name throw.
                foreach (AMenuItem item in menu.Items.Where(i => i.Name != null))
                {
                    manager.Displayables.Add(item.Name, item);
                }
            }
            game.Window.TextInput += manager.Window_TextInput;
            // Runs after the loop, since it lays out every menu in Menus.
            manager.Resized();
            Current = manager;
        }

        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            // Control characters such as backspace are dropped here; Update adds backspace from
            // the Back key.
            if (!char.IsControl(e.Character))
            {
                typed.Append(e.Character);
            }
        }

        public void SetMenu(string name)
        {
            // Forgets the history, so Back does nothing after this.
            SetMenu(name, true);
        }

        /// <summary>
        /// Shows the menu; with resetHistory the way back is forgotten, else Back returns to the menu shown now.
        /// </summary>
        public void SetMenu(string name, bool resetHistory)
        {
            if (resetHistory)
            {
                history.Clear();
            }
            else if (ActualMenu != null)
            {
                // With no menu shown yet, nothing is pushed.
                history.Push(ActualMenu);
            }
            Show(name);
        }

        public void NextMenu(string name)
        {
            SetMenu(name, false);
        }

        /// <summary>
        /// Returns to the menu before; the inline lists of the menu left lose the changes not applied.
        /// </summary>
        public void Back()
        {
            // With an empty history, Back does nothing.
            if (history.Count > 0)
            {
                foreach (InlineList list in Menus[ActualMenu].MenuItems.OfType<InlineList>())
                {
                    list.Revert();
                }
                Show(history.Pop());
            }
        }

        /// <summary>
        /// The old menu is deactivated before the new one is activated. The popup is left as it is.
        /// </summary>
        void Show(string name)
        {
            if (ActualMenu != null)
            {
                Menus[ActualMenu].OnDeactivated();
            }
            ActualMenu = name;
            Menus[name].OnActivated();
        }

        public void ShowPopup(string name)
        {
            // Clears modal; a popup shown before is replaced.
            modal = false;
            popup = Menus[name];
            popup.OnActivated();
        }

        public void HidePopup()
        {
            popup = null;
            modal = false;
        }

        /// <summary>
        /// Shows the text in the MessageBox popup until the user closes it.
        /// </summary>
        public void ShowMessageBox(string text, bool isError)
        {
            // Both items must exist in the XML, else the lookup throws.
            Label label = Displayables["messageBoxText"] as Label;
            label.Text = text;
            label.TextColor = isError ? Color.OrangeRed : Color.White;
            // Shown so the user can close the box.
            Displayables["messageBoxOk"].Visible = true;
            ShowPopup("MessageBox");
        }

        /// <summary>
        /// Shows the text and holds every input until the code hides it (HidePopup or another message box).
        /// </summary>
        public void ShowModalMessageBox(string text, bool isError)
        {
            // Must come before modal is set, because ShowPopup clears modal.
            ShowMessageBox(text, isError);
            Displayables["messageBoxOk"].Visible = false;
            modal = true;
        }

        /// <summary>
        /// Keys and buttons held now do nothing until they are released.
        /// </summary>
        public void ResetInput()
        {
            // What is held now becomes the frame before, so Pressed stays false until the key is
            // released and pressed again.
            oldKeyboard = Keyboard.GetState();
            oldMouse = Mouse.GetState();
            typed.Clear();
        }

        public void Update(GameTime gameTime)
        {
            if (ActualMenu == null)
            {
                SetMenu(StartMenu);
            }
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            // The popup takes the input in place of the menu under it.
            Menu menu = popup ?? Menus[ActualMenu];
            AMenuItem item = menu.Selected;
            // The selected item may have become hidden or disabled since the last frame.
            if (item != null && !menu.CanSelect(menu.SelectedItem))
            {
                // an item shown in place of the selected one (Ready and Not ready, Pause and Resume) takes the selection, else the next one
                int swapped = menu.MenuItems.FindIndex(i => i.Visible && i.IsEnabled && i.Bounds == item.Bounds);
                if (swapped >= 0)
                {
                    menu.SelectedItem = swapped;
                }
                else
                {
                    menu.Move(1);
                }
                item = menu.Selected;
            }
            // Counts only the frame the button goes down, and only while the window is active.
            bool click = mouse.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Released && game.IsActive;

            // When modal, only the states and typed text below are refreshed, so input during the
            // box is thrown away.
            if (!modal)
            {
                // Moving or clicking selects the first selectable item under the pointer, and a
                // click goes to that item.
                if ((mouse.Position != oldMouse.Position && game.IsActive) || click)
                {
                    for (int i = 0; i < menu.MenuItems.Count; i++)
                    {
                        if (menu.CanSelect(i) && menu.MenuItems[i].Bounds.Contains(mouse.Position))
                        {
                            menu.Select(i);
                            if (click)
                            {
                                menu.MenuItems[i].Click(this, mouse.Position);
                            }
                            break;
                        }
                    }
                    item = menu.Selected;
                }
                if (click)
                {
                    // the click has acted: no key acts in this frame
                }
                else if (Pressed(keyboard, Keys.Escape))
                {
                    // Escape closes the popup first, then uses the menu's back item, else goes
                    // back.
                    if (popup != null)
                    {
                        HidePopup();
                    }
                    else if (menu.BackItem != null)
                    {
                        // BackItem is the name of an item in Displayables.
                        Displayables[menu.BackItem].Activate(this);
                    }
                    else
                    {
                        Back();
                    }
                }
                else if (Pressed(keyboard, Keys.Up))
                {
                    menu.Move(-1);
                }
                else if (Pressed(keyboard, Keys.Down))
                {
                    menu.Move(1);
                }
                else if (item != null && item.IsEnabled && item.Visible)
                {
                    if (Pressed(keyboard, Keys.Left))
                    {
                        item.Change(-1);
                    }
                    else if (Pressed(keyboard, Keys.Right))
                    {
                        item.Change(1);
                    }
                    else if (Pressed(keyboard, Keys.Enter))
                    {
                        item.Activate(this);
                    }
                    else if (item is Textbox)
                    {
                        if (Pressed(keyboard, Keys.Back))
                        {
                            // Backspace is added after the typed characters, so it removes the
                            // last of them.
                            typed.Append('\b');
                        }
                        foreach (char character in typed.ToString())
                        {
                            (item as Textbox).Type(character);
                        }
                    }
                }
            }
            // Cleared every frame, so text typed while no Textbox is selected is lost.
            typed.Clear();
            oldKeyboard = keyboard;
            oldMouse = mouse;
        }

        bool Pressed(KeyboardState keyboard, Keys key)
        {
            // True only on the frame the key goes down; holding it acts once.
            return keyboard.IsKeyDown(key) && oldKeyboard.IsKeyUp(key);
        }

        /// <summary>
        /// Calls the public method of the action's target by its name, with the action's argument if it has one.
        /// </summary>
        internal void Invoke(MenuItemAction action)
        {
            // Any Target other than "Game" calls the manager.
            object target = action.Target == "Game" ? game : this;
            // Zero arguments or one string argument.
            object[] arguments = action.Argument == null ? new object[0] : new object[] { action.Argument };
            // Takes the first public method with that name and argument count; First throws if
            // there is none.
            MethodInfo method = target.GetType().GetMethods().First(m => m.Name == action.Method && m.GetParameters().Length == arguments.Length);
            method.Invoke(target, arguments);
        }

        public void Draw(GameTime gameTime)
        {
            if (ActualMenu == null)
            {
                return;
            }
            // One Begin and End for the menu and the popup.
            spriteBatch.Begin();
            Menus[ActualMenu].Draw(spriteBatch, Color.White);
            if (popup != null)
            {
                // Dims the whole viewport behind the popup.
                spriteBatch.Draw(MenuHelper.Fill, graphicsDevice.Viewport.Bounds, new Color(0, 0, 0, 160));
                popup.Draw(spriteBatch, Color.White);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Lays the menus out again on the back buffer's new size.
        /// </summary>
        public void Resized()
        {
            // Width and height are scaled apart, so the layout stretches when the aspect differs
            // from 800x480.
            Vector2 scale = new Vector2(graphicsDevice.PresentationParameters.BackBufferWidth / BaseWidth, graphicsDevice.PresentationParameters.BackBufferHeight / BaseHeight);
            foreach (Menu menu in Menus.Values)
            {
                menu.Layout(scale);
            }
        }

        public void Dispose()
        {
            // Undoes the subscription made in Load.
            game.Window.TextInput -= Window_TextInput;
            MenuHelper.Fill.Dispose();
        }
    }
}
