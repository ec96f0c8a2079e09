// Stands in for the engine's UnityEngine.Keyframe: one key of an AnimationCurve.
namespace UnityEngine
{
    /// <summary>
    /// A key: its time, its value, and the slopes of the curve arriving at it and leaving it.
    /// </summary>
    public struct Keyframe
    {
        public Keyframe(float time, float value, float inTangent, float outTangent)
            : this()
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }

        public float value { get; set; }

        public float inTangent { get; set; }

        public float outTangent { get; set; }
    }
}
