using Microsoft.Xna.Framework;

namespace BrariTro.Util
{
    /// <summary>
    /// Translation, rotation (degrees) and scale of a level element.
    /// </summary>
    public class MatrixTransforms
    {
        public Vector3 Translation { get; set; }

        /// <summary>
        /// Rotation around X, Y and Z in degrees.
        /// </summary>
        public Vector3 Rotation { get; set; }

        public Vector3 Scale { get; set; }

        public MatrixTransforms()
        {
            Scale = Vector3.One;
        }

        /// <summary>
        /// World matrix: scale, then rotation, then translation.
        /// </summary>
        public Matrix CreateTransform()
        {
            return Matrix.CreateScale(Scale) *
                Matrix.CreateRotationX(MathHelper.ToRadians(Rotation.X)) *
                Matrix.CreateRotationY(MathHelper.ToRadians(Rotation.Y)) *
                Matrix.CreateRotationZ(MathHelper.ToRadians(Rotation.Z)) *
                Matrix.CreateTranslation(Translation);
        }
    }
}
