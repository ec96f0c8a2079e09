using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Math
{
    /// <summary>
    /// A path along the Bezier curve of its control points, cut into short straight arcs; each arc knows its direction,
    /// its turn from the previous arc and the speed coefficient that the accelerations, brakings and turns give it.
    /// </summary>
    public class BezierPathDetailed
    {
        private readonly List<ArcData> arcs = new List<ArcData>();

        /// <param name="points">The control points: the curve starts on the first one and ends on the last one.</param>
        /// <param name="step">The step of the curve parameter (0 to 1) between the ends of an arc.</param>
        /// <param name="speedReductionFactorMin">The speed reduction on an arc that goes straight on.</param>
        /// <param name="speedReductionFactorMax">The speed reduction on an arc that turns back.</param>
        /// <param name="accelerationDistance">The distance over which the speed grows from nothing at the start.</param>
        /// <param name="brakingDistance">The distance over which the speed falls to nothing at the end.</param>
        public BezierPathDetailed(Vector3[] points, float step, float speedReductionFactorMin, float speedReductionFactorMax, float accelerationDistance, float brakingDistance)
        {
            this.Points = points;
            this.Step = step;
            this.SpeedReductionFactorMin = speedReductionFactorMin;
            this.SpeedReductionFactorMax = speedReductionFactorMax;
            this.AccelerationDistance = accelerationDistance;
            this.BrakingDistance = brakingDistance;
            this.RequestedTimeCoef = 1f;
        }

        /// <summary>
        /// Gets the length of the path, once built.
        /// </summary>
        public float CurveLength { get; private set; }

        /// <summary>
        /// Gets the time the path takes at its arcs' speed coefficients, to the time it takes at full speed: the factor
        /// of the full speed that covers the path in a given time.
        /// </summary>
        public float RequestedTimeCoef { get; private set; }

        protected Vector3[] Points { get; private set; }

        protected float Step { get; private set; }

        private float SpeedReductionFactorMin { get; set; }

        private float SpeedReductionFactorMax { get; set; }

        private float AccelerationDistance { get; set; }

        private float BrakingDistance { get; set; }

        /// <summary>
        /// Cuts the curve into arcs and gives each arc its speed coefficient.
        /// </summary>
        public void BuildCurve()
        {
            this.arcs.Clear();
            this.CurveLength = 0f;
            List<Vector3> samples = this.SampleCurve();
            for (int index = 1; index < samples.Count; index++)
            {
                Vector3 delta = samples[index] - samples[index - 1];
                float length = delta.magnitude;
                if (length <= Vector3.kEpsilon)
                {
                    continue;
                }

                ArcData arc = new ArcData();
                arc.Position = samples[index - 1];
                arc.Direction = delta / length;
                arc.Length = length;
                arc.Distance = this.CurveLength;
                arc.Rotation = Quaternion.LookRotation(arc.Direction);
                if (this.arcs.Count > 0)
                {
                    arc.RelativeAngle = Vector3.Angle(this.arcs[this.arcs.Count - 1].Direction, arc.Direction);
                }

                this.arcs.Add(arc);
                this.CurveLength += length;
            }

            float time = 0f;
            foreach (ArcData arc in this.arcs)
            {
                float middle = arc.Distance + arc.Length / 2f;
                float coef = 1f - this.SpeedReductionFactorMin - (this.SpeedReductionFactorMax - this.SpeedReductionFactorMin) * arc.RelativeAngle / 180f;
                if (this.AccelerationDistance > 0f)
                {
                    coef = Mathf.Min(coef, middle / this.AccelerationDistance);
                }

                if (this.BrakingDistance > 0f)
                {
                    coef = Mathf.Min(coef, (this.CurveLength - middle) / this.BrakingDistance);
                }

                arc.SpeedCoef = coef;
                time += arc.Length / coef;
            }

            this.RequestedTimeCoef = this.CurveLength > 0f ? time / this.CurveLength : 1f;
        }

        /// <summary>
        /// Gets the arc of the specified index, or null if the path has no such arc.
        /// </summary>
        public ArcData GetArcByIndex(int index)
        {
            return index >= 0 && index < this.arcs.Count ? this.arcs[index] : null;
        }

        public int GetArcsCount()
        {
            return this.arcs.Count;
        }

        /// <summary>
        /// Gets the arc, the position and the rotation at a distance along the path.
        /// </summary>
        /// <returns>false once the distance reaches the end of the path (then the position is the end).</returns>
        public bool GetCurvePositionAndRotation(float distance, ref ArcData arc, ref Vector3 position, ref Quaternion rotation)
        {
            if (this.arcs.Count == 0)
            {
                arc = null;
                position = this.Points[this.Points.Length - 1];
                return false;
            }

            int index = 0;
            while (index < this.arcs.Count - 1 && this.arcs[index + 1].Distance <= distance)
            {
                index++;
            }

            arc = this.arcs[index];
            position = arc.Position + arc.Direction * Mathf.Clamp(distance - arc.Distance, 0f, arc.Length);
            rotation = arc.Rotation;
            return distance < this.CurveLength;
        }

        /// <summary>
        /// Gets the points of the curve at each step of its parameter, both ends included.
        /// </summary>
        protected virtual List<Vector3> SampleCurve()
        {
            List<Vector3> samples = new List<Vector3>();
            BezierPathDetailed.Sample(this.Points, this.Step, samples);
            return samples;
        }

        /// <summary>
        /// Adds the points of the Bezier curve of the control points at each step of its parameter, both ends included.
        /// </summary>
        protected static void Sample(Vector3[] controlPoints, float step, List<Vector3> samples)
        {
            int count = Mathf.Max(1, Mathf.CeilToInt(1f / step));
            Vector3[] points = new Vector3[controlPoints.Length];
            for (int sample = 0; sample <= count; sample++)
            {
                // De Casteljau: the points are blended two by two until one remains.
                float t = (float)sample / count;
                controlPoints.CopyTo(points, 0);
                for (int level = points.Length - 1; level > 0; level--)
                {
                    for (int index = 0; index < level; index++)
                    {
                        points[index] = Vector3.Lerp(points[index], points[index + 1], t);
                    }
                }

                samples.Add(points[0]);
            }
        }

        /// <summary>
        /// A straight piece of the path.
        /// </summary>
        public class ArcData
        {
            /// <summary>
            /// The start of the arc.
            /// </summary>
            public Vector3 Position;

            public Vector3 Direction { get; internal set; }

            public float Length { get; internal set; }

            /// <summary>
            /// Gets the angle, in degrees, between the previous arc and this one.
            /// </summary>
            public float RelativeAngle { get; internal set; }

            public Quaternion Rotation { get; internal set; }

            /// <summary>
            /// Gets the factor of the full speed on this arc.
            /// </summary>
            public float SpeedCoef { get; internal set; }

            /// <summary>
            /// Gets the distance along the path at which the arc starts.
            /// </summary>
            internal float Distance { get; set; }
        }
    }
}
