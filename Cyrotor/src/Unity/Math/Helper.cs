using UnityEngine;

namespace Cyrotor.Unity.Math
{
    /// <summary>
    /// Angle helpers.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gets the same angle, in radians, between 0 (included) and two pi (excluded).
        /// </summary>
        public static float GetPositiveAngle(float angle)
        {
            angle %= 2f * Mathf.PI;
            return angle < 0f ? angle + 2f * Mathf.PI : angle;
        }
    }
}
