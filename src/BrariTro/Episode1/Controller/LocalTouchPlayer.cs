using CyviTia.XNA.RemoteController;

namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// A local player on the touch screen: its state is the touch controller's virtual gamepad.
    /// </summary>
    public class LocalTouchPlayer : APlayer
    {
        TouchController controller;

        public LocalTouchPlayer(string Name, TouchController controller)
            : base(Name)
        {
            this.controller = controller;
        }

        public override void Update()
        {
            base.Update();
            ControllerStateActual = controller.GetState();
        }

        public override void Dispose()
        {
        }
    }
}
