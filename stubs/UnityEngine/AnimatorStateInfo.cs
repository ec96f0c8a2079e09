// Stands in for the engine's UnityEngine.AnimatorStateInfo: the state that a layer of an Animator is in.
namespace UnityEngine
{
    /// <summary>
    /// The state of an animator layer.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime)
        {
            this.normalizedTime = normalizedTime;
        }

        /// <summary>
        /// How far the state has played: its integer part counts the loops.
        /// </summary>
        public float normalizedTime { get; private set; }

        /// <summary>
        /// The hash of the state's name: 0, as no state machine runs and no state has a name.
        /// </summary>
        public int nameHash
        {
            get { return 0; }
        }

        /// <summary>
        /// The hash of the state's tag: 0, as no state has a tag.
        /// </summary>
        public int tagHash
        {
            get { return 0; }
        }

        /// <summary>
        /// True when the state has that name ("Layer.State"): never, as no state machine runs and no state has a name.
        /// </summary>
        public bool IsName(string name)
        {
            return false;
        }
    }
}
