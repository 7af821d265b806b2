using System;

namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// Base for all players; it keeps the inputs of the current and previous frame.
    /// </summary>
    public abstract class APlayer : IDisposable
    {
        /// <summary>
        /// Initializes the player with default controller states.
        /// </summary>
        /// <param name="name">The name of the player.</param>
        public APlayer(string name)
        {
            this.Name = name;
            this.actual = VirtualGamepadState.Default;
            this.last = VirtualGamepadState.Default;
        }

        public string Name { get; private set; }
        /// <summary>
        /// The previous state of the controller.
        /// </summary>
        protected VirtualGamepadState last;

        /// <summary>
        /// This property represents the current state of the actions on the controller.
        /// </summary>
        protected VirtualGamepadState actual;


        public VirtualGamepadState ControllerStateActual
        {
            get { return actual; }
            protected set { actual = value; }
        }

        public VirtualGamepadState ControllerStatePrevious { get { return last; } }

        #region Methods
        /// <summary>
        /// Updates the state of the InputController.
        /// This method should be called in the every Update of the game loop.
        /// </summary>
        public virtual void Update()
        {
            // The copy must happen before the reset, or the previous frame's inputs are lost.
            last = ControllerStateActual;
            actual = VirtualGamepadState.Default;
        }
        /// <summary>
        /// Checks whether the button is down or not, and if down, performs the associated method passed as a parameter, similarly for the release.
        /// </summary>
        /// <param name="button">The button being considered in the object Controller, while being hold down or released.</param>
        /// <param name="isDownAction">The method to be executed in the case that the key is down.</param>
        /// <param name="releasedAction">The method to be executed in the case that the key is released.</param>
        protected void ControllerAction(int button, Action<String> isDownAction, Action<String> releasedAction)
        {
            // Down takes priority. The release action fires only on the first frame after a button
            // goes up, and nothing fires while it stays up.
            VirtualGamepadState actControllerState = ControllerStateActual;
            if (actControllerState[button] == true)
            {
                isDownAction(Name);
            }
            else if (ControllerStatePrevious[button] == true)
            {
                releasedAction(Name);
            }
        }
        #endregion

        /// <summary>
        /// Writes only this frame's inputs; the next Update clears them.
        /// </summary>
        protected void SetState(bool state, int button)
        {
            actual[button] = state;
        }

        public abstract void Dispose();
    }
}
