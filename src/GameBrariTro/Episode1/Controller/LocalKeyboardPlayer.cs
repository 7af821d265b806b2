/*
 * Turns the shared keyboard into one player's controls, using that player's key bindings, which
 * are loaded at creation and written back on Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariTro.Episode1.Controller
{
    class LocalKeyboardPlayer : APlayer
    {
        ControlConfig config;
        
        KeyboardState LastState;
        KeyboardState ActualState;
        int allowReset;

        PlayerIndex index;
        int id;
        public LocalKeyboardPlayer(string Name, int playerID)
            : base(Name)
        {
			id = playerID;
			// Only IDs 0 to 3 map to an XNA PlayerIndex; other IDs keep the default,
			// PlayerIndex.One.
			if (playerID >= 0 && playerID <= 3)
			{
				index = (PlayerIndex)playerID;
			}
            // Bindings load from "Defaults\Player N", where N is the ID plus one, and any load
            // error falls back to the default key set; Dispose saves under the player's name
            // instead.
            try
            {
                config = ControlConfig.Load(string.Format("Defaults\\Player {0}", playerID + 1));
            }
            catch (Exception)
            {
                config = new ControlConfig(ControlConfig.DefaultKeySet);
            }
        }
        void KeyboardAction(Keys key,Action<string> isDownAction,Action<string> releasedAction)
        {
            // The down action fires on every frame the key is held, and the release action only on
            // the first frame it is up.
            if (ActualState.IsKeyDown(key))
            {
                isDownAction(Name);
            }
            else
            {
                if (LastState.IsKeyDown(key))
                    releasedAction(Name);
            }
        }
        public override void Update()
        {
            base.Update();
            LastState = ActualState;
            ActualState = Keyboard.GetState();
            for (int i = 0; i < 6; i++)
            {
                // Binding i feeds controller slot i for all six slots.
                this.SetState(ActualState.IsKeyDown(config[i]), i);
            }
        }

        public override void Dispose()
        {
            config.Save(Name);
        }


    }
}
