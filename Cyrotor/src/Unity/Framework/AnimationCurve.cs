using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A named curve of the AnimationCurve database (a season's duration by turn, a diplomatic score's progression):
    /// its keys, read as &lt;Key Time="0" Value="0" InTangent="0" OutTangent="0" /&gt;, make the engine curve it evaluates.
    /// </summary>
    public class AnimationCurve : IDatatableElement
    {
        private UnityEngine.AnimationCurve curve;

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlElement("Key")]
        public Key[] Keys { get; set; }

        [XmlIgnore]
        public UnityEngine.AnimationCurve Curve
        {
            get
            {
                if (this.curve == null)
                {
                    Key[] keys = this.Keys ?? new Key[0];
                    UnityEngine.Keyframe[] keyframes = new UnityEngine.Keyframe[keys.Length];
                    for (int index = 0; index < keys.Length; index++)
                    {
                        keyframes[index] = new UnityEngine.Keyframe(keys[index].Time, keys[index].Value, keys[index].InTangent, keys[index].OutTangent);
                    }

                    this.curve = new UnityEngine.AnimationCurve(keyframes);
                }

                return this.curve;
            }
        }

        /// <summary>
        /// The curve's value at x (a normalized value, 0 to 1) mapped onto [minimum, maximum].
        /// </summary>
        public float EvaluateAndUnnormalize(float x, float minimum, float maximum)
        {
            return minimum + (this.Curve.Evaluate(x) * (maximum - minimum));
        }

        /// <summary>
        /// The x of [from, to], walked by step, whose (normalized) value is nearest to the given one.
        /// </summary>
        public float FindNearestXValue(float value, float from, float to, float step)
        {
            float nearest = from;
            float distance = float.MaxValue;
            for (float x = from; x <= to; x += step)
            {
                float gap = System.Math.Abs(this.Curve.Evaluate(x) - value);
                if (gap < distance)
                {
                    distance = gap;
                    nearest = x;
                }
            }

            return nearest;
        }

        /// <summary>
        /// One key of the curve.
        /// </summary>
        public class Key
        {
            [XmlAttribute]
            public float Time { get; set; }

            [XmlAttribute]
            public float Value { get; set; }

            [XmlAttribute]
            public float InTangent { get; set; }

            [XmlAttribute]
            public float OutTangent { get; set; }
        }
    }
}
