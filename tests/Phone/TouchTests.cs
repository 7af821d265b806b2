/*
 * Runs the phone build's local match on touch controls. Touches go into MonoGame's TouchPanel
 * through its non-public AddEvent, with the display size set to the window so touch positions are
 * window pixels. The thumbstick, the attack button and then the arrows are each checked by where
 * the fighter moves or what it does. The finally block returns to the menus even when a check
 * fails.
 */
using System.Linq;
using System.Reflection;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Controller.AI;
using BrariTro.TextureMenu;
using CyviTia.XNA.RemoteController;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The phone build (WINDOWS_PHONE, as stubs/PhoneHost starts it): a local match on the touch controls.
    /// </summary>
    [Collection("Game")]
    public class TouchTests
    {
        readonly GameFixture fixture;

        public TouchTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        // DesktopGL has no touch screen: the touches go in where the phone's would
        void Touch(int id, TouchLocationState state, float x, float y, int frames)
        {
            // Looks up the static AddEvent(int, TouchLocationState, Vector2) by its exact
            // parameter types and queues one touch. It then steps the given number of frames so
            // the game reads the touch.
            typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null).Invoke(null, new object[] { id, state, new Vector2(x, y) });
            fixture.Step(frames);
        }

        [Fact]
        public void TouchesRunAndPunchThePhonePlayerAndTouchArrowsSwitchesToTheArrows()
        {
            GameBrariTro game = fixture.Game;
            fixture.StartMatch("Frag limit");
            TouchPanel.DisplayWidth = game.Window.ClientBounds.Width; // touches in the window's pixels
            TouchPanel.DisplayHeight = game.Window.ClientBounds.Height;
            try
            {
                // Exactly one TouchController and one TouchGamePadDisplay must be present. Fighter
                // 0 plays by touch and Fighter 1 is an AI.
                TouchController controller = game.Components.OfType<TouchController>().Single();
                Assert.Single(game.Components.OfType<TouchGamePadDisplay>());
                Assert.IsType<LocalTouchPlayer>(game.players["Fighter 0"]);
                Assert.IsType<AIPlayer>(game.players["Fighter 1"]);
                PlayableCharacter fighter = game.characters["Fighter 0"];
                Assert.False(controller.UseArrows);
                fixture.Step(30);

                // the thumbstick, not dragged past its bounds, dragged left runs left; ATK punches
                Vector2 start = fighter.Position;
                Touch(1, TouchLocationState.Pressed, 61, 380, 1);
                // A drag to x 140 leaves the stick at its default rectangle, while a drag to x 110
                // moves it to (30, 330, 100, 100). The 15 frames held there must carry the fighter
                // more than 0.2 to the left.
                Touch(1, TouchLocationState.Moved, 140, 380, 1);
                Assert.Equal(controller.ThumbstickDefault, controller.Thumbstick);
                Touch(1, TouchLocationState.Moved, 110, 380, 15);
                Assert.Equal(new Rectangle(30, 330, 100, 100), controller.Thumbstick);
                Assert.True(fighter.Position.X < start.X - 0.2f, "the fighter did not run left");
                // A second finger (id 2) at 690, 410 must start an attack within two frames, while
                // the first finger stays down.
                Touch(2, TouchLocationState.Pressed, 690, 410, 2);
                Assert.True(fighter.Actions.Status.Attacking);
                Touch(1, TouchLocationState.Released, 110, 380, 0);
                // With both fingers lifted, the stick returns to its default rectangle.
                Touch(2, TouchLocationState.Released, 690, 410, 15);
                Assert.Equal(controller.ThumbstickDefault, controller.Thumbstick);

                // Options' "Touch arrows" during the match: the right arrow runs right
                fixture.Press(Keys.Escape);
                MenuManager.Current.NextMenu("Options");
                MenuManager.Current["Options"].SelectedItem = MenuManager.Current["Options"].MenuItems.IndexOf(MenuManager.Current.Displayables["checkBoxTouch"]);
                fixture.Press(Keys.Enter);
                // Ticking "Touch arrows" in Options must turn on UseArrows. SwitchToLevel then
                // returns to the match.
                Assert.True(controller.UseArrows);
                game.SwitchToLevel();
                start = fighter.Position;
                // A touch on the right arrow, held 15 frames, must carry the fighter more than 0.2
                // to the right.
                Touch(3, TouchLocationState.Pressed, 675, 225, 15);
                Assert.True(fighter.Position.X > start.X + 0.2f, "the fighter did not run right");
                Touch(3, TouchLocationState.Released, 675, 225, 0);
                Touch(4, TouchLocationState.Pressed, 100, 60, 2);
                Assert.Equal(0x03, game.players["Fighter 0"].ControllerStateActual.ConvertToByte()); // up-left: up, left
                Touch(4, TouchLocationState.Released, 100, 60, 1);
            }
            finally
            {
                // Returns to the menus whether or not the checks passed, so the shared game is
                // left in the menus.
                fixture.BackToMenus();
            }
        }
    }
}
