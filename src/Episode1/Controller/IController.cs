/*
 * Enums for controllers: movement status from still through fast, plus jump and duck, and six
 * virtual gamepad buttons.
 */
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Controller
{
    public enum MovementStatus : int
    {
        Still,
        Slow,
        Normal,
        Fast,
        Jump,
        Duck,
    }

    public enum VirtualGamepadButtons : byte
    {
        Up,
        Left,
        Down,
        Right,
        Attack,
        Defence,
    }
}
