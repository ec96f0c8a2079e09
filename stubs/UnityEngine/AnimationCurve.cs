// Stands in for the engine's UnityEngine.AnimationCurve: a curve through keyframes, evaluated as the engine does
// (cubic Hermite between keys with their tangents, clamped to the end keys outside them). Its keys round-trip
// through XmlSerializer; Instantiate copies them into a clone, as the engine serializes a curve's keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A float curve over time, defined by keyframes kept in time order.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] curveKeys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// A curve with no key; XmlSerializer builds curves through it.
        /// </summary>
        public AnimationCurve()
            : this(new Keyframe[0])
        {
        }

        public Keyframe[] keys
        {
            get
            {
                return (Keyframe[])this.curveKeys.Clone();
            }

            set
            {
                this.curveKeys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(this.curveKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length
        {
            get { return this.curveKeys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return this.curveKeys[index]; }
        }

        /// <summary>
        /// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>
        /// The curve's value at time: 0 with no key, the first or last key's value before or after them, else the
        /// Hermite spline between the two keys around it (the first key's value where a tangent is infinite: a step).
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe[] keys = this.curveKeys;
            if (keys.Length == 0)
            {
                return 0f;
            }

            if (time <= keys[0].time)
            {
                return keys[0].value;
            }

            int next = 1;
            while (next < keys.Length && keys[next].time <= time)
            {
                next++;
            }

            if (next == keys.Length)
            {
                return keys[next - 1].value;
            }

            Keyframe from = keys[next - 1];
            Keyframe to = keys[next];
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }

            float span = to.time - from.time;
            float t = (time - from.time) / span;
            float t2 = t * t;
            float t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * from.value + (t3 - 2f * t2 + t) * from.outTangent * span + (-2f * t3 + 3f * t2) * to.value + (t3 - t2) * to.inTangent * span;
        }
    }
}
