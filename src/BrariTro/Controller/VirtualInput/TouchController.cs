/*
 * Builds a virtual gamepad state from touch input once per frame. Each Update starts from the
 * default state, keeps the positions of touches that are pressed or moved, and presses buttons
 * whose on-screen rectangles contain one of those points. With UseArrows, six fixed regions map by
 * index to buttons and two top corner regions add diagonals. Otherwise, Attack and Defence
 * rectangles and a draggable thumbstick are used, and the thumbstick's offset from its rest
 * position decides the directions. The constructor adds the component to the game itself and
 * throws if another TouchController is already registered. GetState returns the state built by the
 * last Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.Episode1.Controller;
using BrariTro.Util;
using ExternalClasses;

namespace CyviTia.XNA.RemoteController
{
    /// <summary>
    /// Providing virtual input controller for virtual game pads from touch input.
    /// </summary>
    public class TouchController : Microsoft.Xna.Framework.GameComponent
    {
        public Rectangle[] Regions { get; private set; }

        public Rectangle UpLeftRegion { get; private set; }
        public Rectangle UpRightRegion { get; private set; }

        public Rectangle Attack { get; private set; }
        public Rectangle Defence { get; private set; }


        public bool ThumbstickHit { get; private set; }
        public Rectangle Thumbstick { get; private set; }
        public Rectangle ThumbstickBounds { get; private set; }
        public bool UseArrows { get; set; }


        public Rectangle ThumbstickDefault { get; private set; }
        private BrariTro.Episode1.Controller.VirtualGamepadState vgstate;
        private TouchCollection touches;
        private IEnumerable<Vector2> positionsDown;

        private Vector2 thumbstickThreshold;
        private Vector2 lastThumbstickHit;


        public TouchController(Game game)
            : base(game)
        {
            // The array index is used directly as the button index in UpdateArrows, so the order
            // of these rectangles fixes which button each area presses.
            this.Regions = new[]
                {
                    new Rectangle(300,0,200,150),
                    new Rectangle(0,150,250,150),
                    new Rectangle(300,300,200,150),
                    new Rectangle(550,150,250,150),
                    new Rectangle(600,320,150,150),
                    new Rectangle(50,320,150,150),
                };
            this.ThumbstickBounds = new Rectangle(0, 250, 130, 130);
            this.Thumbstick = new Rectangle(60, 330, 100, 100);
            this.ThumbstickDefault = Thumbstick;
            // Integer division on the width: with a width of 100 the X threshold is 100/6 = 16 and
            // the Y threshold is 100/5 = 20 pixels of thumbstick travel.
            this.thumbstickThreshold = new Vector2(Thumbstick.Width / 6, Thumbstick.Width / 5);

            this.UpLeftRegion = new Rectangle(0, 0, 250, 120);
            this.UpRightRegion = new Rectangle(550, 0, 250, 120);

            this.Attack = new Rectangle(640, 360, 100, 100);
            this.Defence = new Rectangle(500, 360, 100, 100);

            // Checked before this instance is added, so only an already registered TouchController
            // causes the exception.
            var duplicate = game.Components.Where(item => item is TouchController);
            if (duplicate.Count() > 0)
                throw new InvalidOperationException("Cannot create duplicate touch controller");

            vgstate = VirtualGamepadState.Default;

            if (TouchPanel.EnabledGestures != GestureType.Tap)
                TouchPanel.EnabledGestures |= GestureType.Tap;
            if (TouchPanel.EnabledGestures != GestureType.HorizontalDrag)
                TouchPanel.EnabledGestures |= GestureType.HorizontalDrag;
            if (TouchPanel.EnabledGestures != GestureType.VerticalDrag)
                TouchPanel.EnabledGestures |= GestureType.VerticalDrag;
            if (TouchPanel.EnabledGestures != GestureType.Pinch)
                TouchPanel.EnabledGestures |= GestureType.Pinch;
            this.positionsDown = new Vector2[0] { };
            // A very low UpdateOrder makes this component update before components with the
            // default order, so readers of GetState in the same frame see this frame's touches.
            UpdateOrder = System.Int32.MinValue + 100;


            // The component registers itself, so callers only need to construct it.
            Game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            // The state is rebuilt from scratch every frame, so a button is down only while a
            // touch currently lies inside its area.
            vgstate = VirtualGamepadState.Default;
            this.touches = TouchPanel.GetState();
            // Released touches are excluded, so lifting a finger releases its buttons in the same
            // frame.
            this.positionsDown = this.touches.Where(ts => ts.State == TouchLocationState.Moved || ts.State == TouchLocationState.Pressed).Select(ts => ts.Position);
            if (UseArrows)
                UpdateArrows();
            else
            {
                this.vgstate[ControllerState.ATTACK] = RectangleHit(this.Attack);
                this.vgstate[ControllerState.DEFENCE] = RectangleHit(this.Defence);
                UpdateThumbstick();
            }
        }


        private void UpdateArrows()
        {
            // Each region writes true or false to its own button, overwriting whatever the default
            // state held.
            for (int index = 0; index < this.Regions.Length; index++)
            {
                this.vgstate[index] = RectangleHit(this.Regions[index]);
            }

            // Corner regions only ever set buttons to true, so they add to the region results and
            // never release a button.
            if (RectangleHit(this.UpLeftRegion))
            {
                this.vgstate[ControllerState.UP] = true;
                this.vgstate[ControllerState.LEFT] = true;
            }


            if (RectangleHit(this.UpRightRegion))
            {
                this.vgstate[ControllerState.UP] = true;
                this.vgstate[ControllerState.RIGHT] = true;
            }
        }

        private void UpdateThumbstick()
        {
            //gehitete punkt wird unten gesetzt
            Vector2 hitPoint = Vector2.Zero;
            // On success hitPoint holds the first active touch found inside the current thumbstick
            // rectangle.
            if (this.RectangleHit(this.Thumbstick, ref hitPoint))
            {
                // On the first frame of contact only the flag and hit point are recorded, so the
                // stick does not jump to the finger.
                if (ThumbstickHit)
                {
                    // Finger movement since the last frame, e.g. (80,350) to (90,345) gives
                    // (10,-5) and moves the stick from (60,330) to (70,325) if ContainsCropped
                    // accepts that new location.
                    Vector2 diff = hitPoint - lastThumbstickHit;
                    //ok..wir sind im erlaubten bereich, also setzen wir den wert neu
                    if (ThumbstickBounds.ContainsCropped(Thumbstick.LocationV2() + diff))
                    {
                        Thumbstick = Thumbstick.OffsetXY(diff);
                    }
                }
                else
                    ThumbstickHit = true;

                // With the default thresholds, UP is pressed once Y <= 330-20 = 310 and LEFT once
                // X <= 60-16 = 44; DOWN and RIGHT mirror this.
                this.vgstate[ControllerState.UP] = (Thumbstick.Y <= (ThumbstickDefault.Y - thumbstickThreshold.Y));
                this.vgstate[ControllerState.LEFT] = (Thumbstick.X <= (ThumbstickDefault.X - thumbstickThreshold.X));
                this.vgstate[ControllerState.DOWN] = ((Thumbstick.Y >= ThumbstickDefault.Y + thumbstickThreshold.Y));
                this.vgstate[ControllerState.RIGHT] = ((Thumbstick.X >= ThumbstickDefault.X + thumbstickThreshold.X));




                // The stick moves with the finger, so the touch stays inside the stick rectangle
                // while it is dragged.
                this.lastThumbstickHit = hitPoint;
            }
            //zurücksetzen
            else
            {
                // With no touch on the stick, it snaps back to its rest position and the next
                // contact starts a new drag.
                Thumbstick = ThumbstickDefault;
                ThumbstickHit = false;
            }
        }

        /// <summary>
        /// Returns false when there are no active touches.
        /// </summary>
        public bool RectangleHit(Rectangle rect)
        {
            foreach (Vector2 point in positionsDown)
                if (rect.ContainsRounded(point))
                    return true;
            return false;
        }

        /// <summary>
        /// hitpoint is left unchanged when no touch is inside rect.
        /// </summary>
        public bool RectangleHit(Rectangle rect, ref Vector2 hitpoint)
        {
            foreach (Vector2 point in positionsDown)
                if (rect.ContainsRounded(point))
                {
                    hitpoint = point;
                    return true;
                }
            return false;
        }

        public BrariTro.Episode1.Controller.VirtualGamepadState GetState()
        {
            return this.vgstate;
        }
    }
}
