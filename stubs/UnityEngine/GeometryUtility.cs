// Stands in for the engine's UnityEngine.GeometryUtility: view frustum planes and box tests for culling.
namespace UnityEngine
{
    /// <summary>
    /// Frustum planes from a world-to-clip matrix, and the test of a box against them.
    /// </summary>
    public static class GeometryUtility
    {
        /// <summary>
        /// The six planes of what the camera sees.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return GeometryUtility.CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        /// <summary>
        /// The six planes of the frustum that the world-to-projection matrix maps to clip space, in the engine's order
        /// (left, right, bottom, top, near, far), their normals pointing inwards.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 row3 = GeometryUtility.Row(worldToProjectionMatrix, 3);
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                Vector4 row = GeometryUtility.Row(worldToProjectionMatrix, i / 2);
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
