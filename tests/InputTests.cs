/*
 * Checks that PC and Xbox gamepads reach the game without real hardware. The test attaches SDL
 * virtual joysticks through MonoGame's own SDL library and runs the game's SDL event loop so the
 * devices are seen. It then rebuilds the local controller menu and polls players that are created
 * by reflection. The controller icons must change from keyboard to the two pads, and each player's
 * ControllerStateActual byte must show the buttons set. The finally block detaches both joysticks
 * and rebuilds the menu, so later tests see no pads.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using BrariTro.Episode1;
using BrariTro.Episode1.Controller;
using Microsoft.Xna.Framework;
using Nuclex.Input;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// PC and Xbox gamepads.
    /// </summary>
    [Collection("Game")]
    public class InputTests
    {
        /// <summary>
        /// Delegate shapes for the SDL functions looked up by name in Sdl.
        /// </summary>
        delegate int Attach(int type, int axes, int buttons, int hats);
        delegate IntPtr OnDevice(int device);
        delegate int SetValue(IntPtr joystick, int index, short value);

        readonly GameFixture fixture;

        public InputTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        // SDL's virtual joysticks, in MonoGame's own SDL library, stand for the pads this machine lacks
        static T Sdl<T>(string name)
        {
            // Takes the handle of the SDL library that MonoGame loaded and looks the export up in
            // it, so the virtual joysticks live in the same SDL instance the game polls.
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(sdl, name));
        }

        void PumpEvents()
        {
            object platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fixture.Game);
            // Runs the platform's SDL loop once so the game handles joystick added and changed
            // events, then steps one frame.
            platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(platform, null);
            fixture.Step(1);
        }

        [Fact]
        public void AttachedPadsLeadToPCAndXboxPlayersAndIcons()
        {
            GameBrariTro game = fixture.Game;
            var icons = game.ModelPresets["Controllers"];
            MethodInfo menu = typeof(GameBrariTro).GetMethod("InitializeControllerMenu_Local", BindingFlags.Instance | BindingFlags.NonPublic);
            // Built before any pad is attached, so the first player shows the keyboard icon.
            menu.Invoke(game, null);
            Assert.Same(icons["Keyboard1"].Texture, game.ControllerImages[0].Texture);

            int pc = Sdl<Attach>("SDL_JoystickAttachVirtual")(0, 2, 2, 1);
            int xbox = Sdl<Attach>("SDL_JoystickAttachVirtual")(1, 6, 15, 0);
            try
            {
                IntPtr pcPad = Sdl<OnDevice>("SDL_JoystickOpen")(pc);
                Sdl<SetValue>("SDL_JoystickSetVirtualAxis")(pcPad, 1, -30000); // stick up
                Sdl<SetValue>("SDL_JoystickSetVirtualHat")(pcPad, 0, 8); // pad left
                // Button 0 of the first pad and button 1 of the second are held before the events
                // are pumped.
                Sdl<SetValue>("SDL_JoystickSetVirtualButton")(pcPad, 0, 1);
                Sdl<SetValue>("SDL_JoystickSetVirtualButton")(Sdl<OnDevice>("SDL_JoystickOpen")(xbox), 1, 1);
                PumpEvents();
                // Rebuilt after pumping, the menu must now show the PC icon first and the Xbox
                // icon second.
                menu.Invoke(game, null);
                Assert.Same(icons["GamepadPC"].Texture, game.ControllerImages[0].Texture);
                Assert.Same(icons["GamepadXBOX"].Texture, game.ControllerImages[1].Texture);

                Assembly assembly = typeof(APlayer).Assembly;
                // Both players are created from their full type names; the PC player reads
                // ExtendedPlayerIndex.Five and the Xbox player index 0.
                APlayer pcPlayer = (APlayer)Activator.CreateInstance(assembly.GetType("BrariTro.Episode1.Controller.LocalPCGamePadPlayer"), "pc", ExtendedPlayerIndex.Five);
                APlayer xboxPlayer = (APlayer)Activator.CreateInstance(assembly.GetType("BrariTro.Episode1.Controller.LocalXboxPlayer"), "xbox", 0);
                // Each Update reads its pad into ControllerStateActual, which is compared whole as
                // one byte.
                pcPlayer.Update();
                xboxPlayer.Update();
                Assert.Equal(0x13, pcPlayer.ControllerStateActual.ConvertToByte()); // up, left, attack
                Assert.Equal(0x20, xboxPlayer.ControllerStateActual.ConvertToByte()); // block

                Sdl<SetValue>("SDL_JoystickSetVirtualButton")(Sdl<OnDevice>("SDL_JoystickOpen")(xbox), 1, 0);
                // With button 1 released and the right trigger pushed fully, the Xbox player must
                // still report the same byte.
                Sdl<SetValue>("SDL_JoystickSetVirtualAxis")(Sdl<OnDevice>("SDL_JoystickOpen")(xbox), 5, 32767); // right trigger
                PumpEvents();
                xboxPlayer.Update();
                Assert.Equal(0x20, xboxPlayer.ControllerStateActual.ConvertToByte());
            }
            finally
            {
                // Detached even when an assertion fails, then the menu is rebuilt so its icons are
                // back for later tests.
                Sdl<OnDevice>("SDL_JoystickDetachVirtual")(xbox);
                Sdl<OnDevice>("SDL_JoystickDetachVirtual")(pc);
                PumpEvents();
                menu.Invoke(game, null);
            }
            // After detaching, the PC pad slot that the player read must no longer count as
            // attached.
            Assert.False(ExternalClasses.Controls.PCGamePad.input.GetGamePad(ExtendedPlayerIndex.Five).IsAttached);
        }
    }
}
