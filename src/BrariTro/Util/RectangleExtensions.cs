using Microsoft.Xna.Framework;

namespace BrariTro.Util
{
    /// <summary>
    /// Rectangle helpers for the touch controls, whose touches are float positions.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Whether the point, its fractions cut off, lies in the rectangle.
        /// </summary>
        public static bool ContainsCropped(this Rectangle rect, Vector2 point)
        {
            return rect.Contains((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Whether the point, rounded to whole pixels, lies in the rectangle.
        /// </summary>
        public static bool ContainsRounded(this Rectangle rect, Vector2 point)
        {
            return rect.Contains((int)System.Math.Round(point.X), (int)System.Math.Round(point.Y));
        }

        /// <summary>
        /// The rectangle's location as a vector.
        /// </summary>
        public static Vector2 LocationV2(this Rectangle rect)
        {
            return new Vector2(rect.X, rect.Y);
        }

        /// <summary>
        /// The rectangle moved by the offset, its new location's fractions cut off.
        /// </summary>
        public static Rectangle OffsetXY(this Rectangle rect, Vector2 offset)
        {
            return new Rectangle((int)(rect.X + offset.X), (int)(rect.Y + offset.Y), rect.Width, rect.Height);
        }
    }
}
