using System.ComponentModel;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// The view of a level: where the camera stands and its projection.
    /// </summary>
    public class CameraAndPerspective
    {
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Camera CameraConfig { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Perspective PerspectiveConfig { get; set; }

        public CameraAndPerspective()
        {
            CameraConfig = new Camera();
            PerspectiveConfig = new Perspective();
        }
    }

    /// <summary>
    /// Camera position and the point it looks at.
    /// </summary>
    public class Camera
    {
        public Vector3 Position;
        public Vector3 Target;
        public Vector3 Up;

        public Camera()
        {
            Position = new Vector3(0, 1, GameBrariTro.InitCameraDistance);
            Target = Vector3.Zero;
            Up = Vector3.Up;
        }

        /// <summary>
        /// The view matrix of this camera.
        /// </summary>
        public Matrix CameraLookAt()
        {
            return Matrix.CreateLookAt(Position, Target, Up);
        }
    }

    /// <summary>
    /// Perspective projection settings.
    /// </summary>
    public class Perspective
    {
        public float FieldOfView;
        public float AspectRatio;
        public float NearPlane;
        public float FarPlane;

        public Perspective()
        {
            FieldOfView = MathHelper.PiOver4;
            AspectRatio = 16 / 9F;
            NearPlane = 0.1f;
            FarPlane = 1000.0f;
        }

        /// <summary>
        /// The default perspective for the back buffer of the given graphics.
        /// </summary>
        public static Perspective Default(GraphicsDeviceManager graphics)
        {
            return new Perspective
            {
                AspectRatio = (float)graphics.PreferredBackBufferWidth / (float)graphics.PreferredBackBufferHeight
            };
        }

        /// <summary>
        /// The projection matrix of this perspective.
        /// </summary>
        public Matrix PerspectiveFiledOfView()
        {
            return Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearPlane, FarPlane);
        }
    }
}
