using Cyrotor.Unity.Math;
using UnityEngine;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers on 2D vectors.
    /// </summary>
    public static class Vector2Extension
    {
        /// <summary>
        /// Gets the angle from the x axis to the vector, counterclockwise, in radians between 0 and two pi.
        /// </summary>
        public static float PositiveAngle(this Vector2 vector)
        {
            return Helper.GetPositiveAngle(Mathf.Atan2(vector.y, vector.x));
        }
    }
}
