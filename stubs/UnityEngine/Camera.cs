// Stands in for the engine's UnityEngine.Camera. It draws nothing, but its matrices and the conversions between
// world, viewport and screen points are real, with the engine's conventions: camera space looks down -z, clip space
// is OpenGL's (-1..1 on each axis), viewport points run 0..1 over the camera's rect from the bottom left with z the
// distance in front of the camera, screen points are pixels of the screen (or of the target texture).
namespace UnityEngine
{
    /// <summary>
    /// A view into the world.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Half the view height of an orthographic camera, in world units: the engine's default.
        /// </summary>
        private const float OrthographicSize = 5f;

        private float? customAspect;

        private Matrix4x4? customProjection;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Where the camera draws on its target, in 0..1 of the target's size.
        /// </summary>
        public Rect rect { get; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Width over height: set, or that of the pixel rectangle.
        /// </summary>
        public float aspect
        {
            get
            {
                Rect pixels = this.PixelRect;
                return this.customAspect ?? pixels.width / pixels.height;
            }

            set
            {
                this.customAspect = value;
            }
        }

        /// <summary>
        /// The camera-to-clip matrix: set, or the perspective (or orthographic) one of the camera's settings.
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
                Matrix4x4 projection = new Matrix4x4();
                if (this.orthographic)
                {
                    projection.m00 = 1f / (Camera.OrthographicSize * this.aspect);
                    projection.m11 = 1f / Camera.OrthographicSize;
                    projection.m22 = -2f / (far - near);
                    projection.m23 = -(far + near) / (far - near);
                    projection.m33 = 1f;
                }
                else
                {
                    float cotangent = 1f / Mathf.Tan(this.fieldOfView * Mathf.Deg2Rad * 0.5f);
                    projection.m00 = cotangent / this.aspect;
                    projection.m11 = cotangent;
                    projection.m22 = (far + near) / (near - far);
                    projection.m23 = 2f * far * near / (near - far);
                    projection.m32 = -1f;
                }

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
        /// The camera's rectangle in pixels of its target (the screen, or the target texture).
        /// </summary>
        private Rect PixelRect
        {
            get
            {
                float width = this.targetTexture != null ? this.targetTexture.width : Screen.width;
                float height = this.targetTexture != null ? this.targetTexture.height : Screen.height;
                return new Rect(this.rect.x * width, this.rect.y * height, this.rect.width * width, this.rect.height * height);
            }
        }

        /// <summary>
        /// The viewport point of a world point: x and y from 0 to 1 across the camera's rect, z its distance in front of
        /// the camera.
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
            Rect pixels = this.PixelRect;
            return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
        }

        /// <summary>
        /// The ray from the near plane through a screen point (z ignored).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect pixels = this.PixelRect;
            float x = (position.x - pixels.x) / pixels.width * 2f - 1f;
            float y = (position.y - pixels.y) / pixels.height * 2f - 1f;
            Matrix4x4 clipToWorld = (this.projectionMatrix * this.worldToCameraMatrix).inverse;
            Vector3 near = clipToWorld.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = clipToWorld.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
    }
}
