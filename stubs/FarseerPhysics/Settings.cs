// Stand-in for Farseer Physics (XNA): the solver's settings.
using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
    /// <summary>
    /// Constants of the small impulse solver.
    /// </summary>
    public static class Settings
    {
        public const int VelocityIterations = 8;
        public const int PositionIterations = 3;
        public const float LinearSlop = 0.005f;
        public const float Baumgarte = 0.2f;
        public const float MaxLinearCorrection = 0.2f;
        public const float MaxTranslation = 2f;
        public const float MaxRotation = 0.5f * MathHelper.Pi;
    }
}
