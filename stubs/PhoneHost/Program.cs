// Stand-in for the phone's host (XNA on Windows Phone, a device that cannot be had here): it starts the phone build
// of the game (src/ compiled with WINDOWS_PHONE, see PhoneHost.csproj) on the desktop, at the phone's 800x480, and
// lends it a touch screen: the left mouse button held down is the finger (TouchPanel.EnableMouseTouchPoint).
//   dotnet build stubs/PhoneHost/PhoneHost.csproj && cd stubs/PhoneHost/bin/Debug/net10.0 && dotnet PhoneHost.dll
// (from its output folder: the level files are read from the working folder).
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using BrariTro.Episode1;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            using (PhoneGame game = new PhoneGame())
            {
                TouchPanel.EnableMouseTouchPoint = true;
                game.Run();
            }
        }
    }

    /// <summary>
    /// The game as the phone runs it. DesktopGL feeds no mouse to the touch panel, so the host does.
    /// </summary>
    class PhoneGame : GameBrariTro
    {
        static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
        bool touching;

        protected override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down || touching)
            {
                TouchLocationState state = !down ? TouchLocationState.Released : touching ? TouchLocationState.Moved : TouchLocationState.Pressed;
                addTouch.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
                touching = down;
            }
            base.Update(gameTime);
        }
    }
}
