/*
 * Drives the shared menus with key presses through the fixture, then checks which menu
 * MenuManager.Current shows and what the game's lists, name boxes and settings hold. The
 * constructor returns the menus to the first item of MainMenu before every test. Tests that change
 * shared state, such as the player count, a name or a setting, put it back before they end.
 * Reflection reaches what no key can: the window's text input and the game's ActualLevel.
 */
using System.Collections.Generic;
using System.Reflection;
using BrariTro.Episode1;
using BrariTro.Episode1.Configuration;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The menus driven by the keyboard as a user drives them: items call the game's methods by name,
    /// Back, popups, the modal message box, typed text.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture fixture;
        readonly MenuManager menus;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
            menus = MenuManager.Current;
            fixture.Press(Keys.Escape); // a match left running by another test pauses: the menus take the keys again
            // Closes any popup left open and selects MainMenu's item 0, so a bare Enter opens
            // NewGame.
            menus.HidePopup();
            menus.SetMenu("MainMenu");
            menus["MainMenu"].SelectedItem = 0;
        }

        void Type(string text)
        {
            // Sends each character to the non-public OnTextInput of GameWindow, the route real
            // typing takes. One frame is then stepped so the menus take the characters in.
            MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char character in text)
            {
                onTextInput.Invoke(fixture.Game.Window, new object[] { new TextInputEventArgs(character) });
            }
            fixture.Step(1);
        }

        void Select(string menu, string item)
        {
            // Finds the item's index among that menu's items. An item that is not in the menu
            // gives -1.
            menus[menu].SelectedItem = menus[menu].MenuItems.IndexOf(menus.Displayables[item]);
        }

        [Fact]
        public void NewGameOpensFromTheMainMenuAndBackForgetsWhatWasNotApplied()
        {
            fixture.Press(Keys.Enter);

            Assert.Equal("NewGame", menus.ActualMenu);
            // With Frag limit selected, the kills list shows and the time list is hidden. Right
            // moves the type to Time limit and shows the time list.
            Assert.True(menus.Displayables["listKillsCount"].Visible);
            Assert.False(menus.Displayables["listLevelTime"].Visible);

            Select("NewGame", "listGameType");
            fixture.Press(Keys.Right);
            Assert.Equal("Time limit", fixture.Game.ListGameType.SelectedValue);
            Assert.True(menus.Displayables["listLevelTime"].Visible);

            // Back must drop the change that was never applied, so the type returns to Frag limit.
            fixture.Press(Keys.Escape);

            Assert.Equal("MainMenu", menus.ActualMenu);
            Assert.Equal("Frag limit", fixture.Game.ListGameType.SelectedValue);
        }

        [Fact]
        public void CreateGameKeepsTheListsAndOpensChoosePlayer()
        {
            menus.NextMenu("NewGame");
            Select("NewGame", "listPlayerCount");
            // Right raises the player count from 2 to 3, and Create Game applies it. Name boxes 0
            // to 2 show and box 3 stays hidden.
            fixture.Press(Keys.Right);
            Select("NewGame", "menuItemCreateGame");

            fixture.Press(Keys.Enter);

            Assert.Equal("ChoosePlayer", menus.ActualMenu);
            Assert.Equal(3, fixture.Game.PlayerCount);
            Assert.True(fixture.Game.PlayerNames[2].Visible);
            Assert.False(fixture.Game.PlayerNames[3].Visible);

            fixture.Press(Keys.Escape);
            Assert.Equal("NewGame", menus.ActualMenu);
            fixture.Press(Keys.Escape);
            // The applied count outlives Back, so the test sets "2" again and applies it for the
            // tests that follow.
            Assert.Equal(3, fixture.Game.PlayerCount);
            fixture.Game.ListPlayerCount.SelectedValue = "2";
            fixture.Game.ListPlayerCount.SettingsApplied();
        }

        [Fact]
        public void TwoPlayersWithOneNameGetWarningPopup1UntilItIsClosed()
        {
            bool warned = false;
            // The handler only records that WarningPopup1 was opened.
            menus["WarningPopup1"].MenuActivated += (sender, e) => warned = true;
            menus.NextMenu("ChoosePlayer");
            string name = fixture.Game.PlayerNames[0].Text, second = fixture.Game.PlayerNames[1].Text;
            Select("ChoosePlayer", "textBoxPlayer1");
            // Erases the first name's last character and types it back, so the text box must come
            // back to the same name.
            fixture.Press(Keys.Back);
            Type(name.Substring(name.Length - 1));
            Assert.Equal(name, fixture.Game.PlayerNames[0].Text);
            fixture.Game.PlayerNames[1].Text = name;
            Select("ChoosePlayer", "startNewGame");

            // Two fighters with one name must open the warning. The first Escape closes it back to
            // ChoosePlayer, and the second returns to MainMenu.
            fixture.Press(Keys.Enter);

            Assert.True(warned);
            fixture.Press(Keys.Escape);
            Assert.Equal("ChoosePlayer", menus.ActualMenu);
            fixture.Press(Keys.Escape);
            Assert.Equal("MainMenu", menus.ActualMenu);
            fixture.Game.PlayerNames[1].Text = second;
        }

        [Fact]
        public void ModalMessageBoxHoldsTheKeysUntilTheCodeHidesIt()
        {
            menus.NextMenu("Network");

            // A modal box (false as second argument) swallows both Escapes, so the menu stays on
            // Network until HidePopup is called.
            menus.ShowModalMessageBox("Please wait", false);
            fixture.Press(Keys.Escape, Keys.Escape);
            Assert.Equal("Network", menus.ActualMenu);

            menus.HidePopup();
            fixture.Press(Keys.Escape);
            Assert.Equal("MainMenu", menus.ActualMenu);
        }

        [Fact]
        public void TickingMusicAndDynamicCameraInOptionsBeforeAnyLevelReachesTheSettings()
        {
            menus.NextMenu("Options");
            PropertyInfo actualLevel = typeof(GameBrariTro).GetProperty("ActualLevel");
            object played = actualLevel.GetValue(fixture.Game);
            // With no level, the two Enters tick and then untick the camera box. This must run
            // through and leave DynamicCamera as it was.
            actualLevel.SetValue(fixture.Game, null); // no level yet, as after the start
            Select("Options", "checkBoxCamera");
            bool camera = fixture.Game.DynamicCamera;

            fixture.Press(Keys.Enter, Keys.Enter);

            Assert.Equal(camera, fixture.Game.DynamicCamera);
            actualLevel.SetValue(fixture.Game, played);
            Select("Options", "checkBoxMusicPlayer");
            bool music = BrariTroSettings.Current.StartBackgroundMusic;

            // Each Enter on the music box flips StartBackgroundMusic, so two of them leave the
            // setting as it started.
            fixture.Press(Keys.Enter);

            Assert.Equal(!music, BrariTroSettings.Current.StartBackgroundMusic);
            fixture.Press(Keys.Enter);
            Assert.Equal(music, BrariTroSettings.Current.StartBackgroundMusic);
        }
    }
}
