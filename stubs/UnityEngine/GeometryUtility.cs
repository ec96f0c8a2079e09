// Stands in for the engine's UnityEngine.GeometryUtility: a camera's frustum planes and box tests for culling.
namespace UnityEngine
{
    /// <summary>
    /// Frustum planes of a camera, and the test of a box against them.
    /// </summary>
    public static class GeometryUtility
    {
        /// <summary>
        /// The six planes of what the camera sees, from its world-to-clip matrix, in the engine's order (left, right,
        /// bottom, top, near, far), their normals pointing inwards.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Matrix4x4 worldToClip = camera.projectionMatrix * camera.worldToCameraMatrix;
            Vector4 row3 = GeometryUtility.Row(worldToClip, 3);
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                Vector4 row = GeometryUtility.Row(worldToClip, i / 2);
                Vector4 plane = i % 2 == 0 ? row3 + row : row3 - row;
                float length = ((Vector3)plane).magnitude;
                planes[i] = new Plane(plane, plane.w / length);
            }

            return planes;
        }

        /// <summary>
        /// True when the box lies inside all the planes, or across one of them.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 normal = planes[i].normal;
                float radius = extents.x * Mathf.Abs(normal.x) + extents.y * Mathf.Abs(normal.y) + extents.z * Mathf.Abs(normal.z);
                if (Vector3.Dot(normal, center) + planes[i].distance + radius < 0f)
                {
                    return false;
                }
            }

            return true;
        }

        private static Vector4 Row(Matrix4x4 matrix, int row)
        {
            return new Vector4(matrix[row, 0], matrix[row, 1], matrix[row, 2], matrix[row, 3]);
        }
    }
}
