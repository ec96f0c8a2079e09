using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Math
{
    /// <summary>
    /// A path that goes through each of its points, one cubic Bezier curve from a point to the next, whose tangent at a
    /// point follows the line from the point before to the point after.
    /// </summary>
    public class BezierPathDetailedInterpolation : BezierPathDetailed
    {
        /// <param name="smoothness">The length of the tangents, as a part of the distance between two points.</param>
        public BezierPathDetailedInterpolation(Vector3[] points, float step, float speedReductionFactorMin, float speedReductionFactorMax, float accelerationDistance, float brakingDistance, float smoothness)
            : base(points, step, speedReductionFactorMin, speedReductionFactorMax, accelerationDistance, brakingDistance)
        {
            this.Smoothness = smoothness;
        }

        private float Smoothness { get; set; }

        /// <summary>
        /// Gets the arc, the position and the rotation at a distance along the path.
        /// </summary>
        /// <returns>false once the distance reaches the end of the path (then the position is the end).</returns>
        public bool GetCurvePositionAndRotation(float distance, out BezierPathDetailed.ArcData arc, out Vector3 position, out Quaternion rotation)
        {
            arc = null;
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return base.GetCurvePositionAndRotation(distance, ref arc, ref position, ref rotation);
        }

        protected override List<Vector3> SampleCurve()
        {
            List<Vector3> samples = new List<Vector3>();
            Vector3[] points = this.Points;
            for (int index = 0; index < points.Length - 1; index++)
            {
                float length = Vector3.Distance(points[index], points[index + 1]) * this.Smoothness;
                Vector3[] controlPoints = new Vector3[]
                {
                    points[index],
                    points[index] + this.GetTangent(index) * length,
                    points[index + 1] - this.GetTangent(index + 1) * length,
                    points[index + 1]
                };

                BezierPathDetailed.Sample(controlPoints, this.Step, samples);
            }

            return samples;
        }

        private Vector3 GetTangent(int index)
        {
            Vector3[] points = this.Points;
            return (points[Mathf.Min(index + 1, points.Length - 1)] - points[Mathf.Max(index - 1, 0)]).normalized;
        }
    }
}
