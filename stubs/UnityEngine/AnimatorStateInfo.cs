// Stands in for the engine's UnityEngine.AnimatorStateInfo: the state that a layer of an Animator is in.
namespace UnityEngine
{
    /// <summary>
    /// The state of an animator layer.
    /// </summary>
    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName, float normalizedTime)
        {
            this.stateName = stateName;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>
        /// How far the state has played: its integer part counts the loops.
        /// </summary>
        public float normalizedTime { get; private set; }

        /// <summary>
        /// True when the state has that name ("Layer.State"); no state is nameless.
        /// </summary>
        public bool IsName(string name)
        {
            return this.stateName != null && this.stateName == name;
        }
    }
}
