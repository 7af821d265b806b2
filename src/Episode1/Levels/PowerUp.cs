using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Levels
{
    public enum PowerUpType : int
    {
        None = 0,
        SuperSpeed = 1,
        SlowSpeed,
        SuperJump,
        ControlSwitch,
        Invisibility,
        SuperPunch
    }
}
