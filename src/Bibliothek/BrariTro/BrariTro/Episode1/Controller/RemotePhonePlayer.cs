/*
 * A player whose controller input comes from a phone over a multicast client; each Update
 * refreshes the receiver and then copies the state for this player's gamepad id into
 * ControllerStateActual.
 */
namespace BrariTro.Episode1.Controller {
    using CyviTia.Phone.Net;


    internal class RemotePhonePlayer : APlayer {

        private MulticastClient client;
        private RemoteGamepadReceiver gamepad;
        /// <summary>
        /// Selects which gamepad's state is read from the receiver.
        /// </summary>
        private byte id;

        public RemotePhonePlayer(string name, byte gamepadid, MulticastClient client) : base(name) {
            this.gamepad = new RemoteGamepadReceiver(client);
            this.client = client;
            this.id = gamepadid;
        }

        public override void Dispose() {
            this.gamepad.Dispose();
        }

        public override void Update() {
            base.Update();
            this.gamepad.Update();

            this.ControllerStateActual = this.gamepad.GetState(id);
        }
    }
}
