// Stands in for the engine's UnityEngine.Camera. It draws nothing, but its matrices and the conversions between
// world, viewport and screen points are real, with the engine's conventions: camera space looks down -z, clip space
// is OpenGL's (-1..1 on each axis), viewport points run 0..1 over the whole target from the bottom left with z the
// distance in front of the camera, screen points are pixels of the screen (or of the target texture).
namespace UnityEngine
{
    /// <summary>
    /// A view into the world.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private float? customAspect;

        private Matrix4x4? customProjection;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        /// <summary>
        /// Held only: the projection stays perspective unless one is set.
        /// </summary>
        public bool orthographic { get; set; }

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Where the camera draws on its target, in 0..1 of the target's size: all of it.
        /// </summary>
        public Rect rect { get; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Width over height: set, or that of the target.
        /// </summary>
        public float aspect
        {
            get
            {
                return this.customAspect ?? this.PixelWidth / this.PixelHeight;
            }

            set
            {
                this.customAspect = value;
            }
        }

        /// <summary>
        /// The camera-to-clip matrix: set, or the perspective one of the camera's settings.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (this.customProjection.HasValue)
                {
                    return this.customProjection.Value;
                }

                float near = this.nearClipPlane;
                float far = this.farClipPlane;
                float cotangent = 1f / Mathf.Tan(this.fieldOfView * Mathf.Deg2Rad * 0.5f);
                Matrix4x4 projection = new Matrix4x4();
                projection.m00 = cotangent / this.aspect;
                projection.m11 = cotangent;
                projection.m22 = (far + near) / (near - far);
                projection.m23 = 2f * far * near / (near - far);
                projection.m32 = -1f;
                return projection;
            }

            set
            {
                this.customProjection = value;
            }
        }

        /// <summary>
        /// World to camera space: the inverse of the transform's position and rotation, with z turned to look down -z.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * Matrix4x4.TRS(this.transform.position, this.transform.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return this.worldToCameraMatrix.inverse; }
        }

        /// <summary>
        /// The size in pixels of the camera's target: the screen, or the target texture.
        /// </summary>
        private float PixelWidth
        {
            get { return this.targetTexture != null ? this.targetTexture.width : Screen.width; }
        }

        private float PixelHeight
        {
            get { return this.targetTexture != null ? this.targetTexture.height : Screen.height; }
        }

        /// <summary>
        /// The viewport point of a world point: x and y from 0 to 1 across the target, z its distance in front of the
        /// camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 inCamera = this.worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = this.projectionMatrix * new Vector4(inCamera.x, inCamera.y, inCamera.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -inCamera.z);
        }

        /// <summary>
        /// The screen point of a world point, in pixels from the bottom left; z is its distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = this.WorldToViewportPoint(position);
            return new Vector3(viewport.x * this.PixelWidth, viewport.y * this.PixelHeight, viewport.z);
        }

        /// <summary>
        /// The ray from the near plane through a screen point (z ignored).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / this.PixelWidth * 2f - 1f;
            float y = position.y / this.PixelHeight * 2f - 1f;
            Matrix4x4 clipToWorld = (this.projectionMatrix * this.worldToCameraMatrix).inverse;
            Vector3 near = clipToWorld.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = clipToWorld.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
    }
}
