// Stands in for the engine's UnityEngine.Animator (Mecanim). No animation plays: the state machine assets do not ship,
// so no layer is ever in a named state. The parameters the code sets, the layer weights and the forced state time are
// held; a clone starts from none, as the engine's does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs an animator state machine on its GameObject, driven by named parameters.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        [NonSerialized]
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        [NonSerialized]
        private Dictionary<string, int> integers = new Dictionary<string, int>();

        [NonSerialized]
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        [NonSerialized]
        private HashSet<string> triggers = new HashSet<string>();

        [NonSerialized]
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        [NonSerialized]
        private float normalizedTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// A controller has at least its base layer; no controller, no layer.
        /// </summary>
        public int layerCount
        {
            get { return this.runtimeAnimatorController != null ? 1 : 0; }
        }

        public void SetFloat(string name, float value)
        {
            this.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return this.floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetInteger(string name, int value)
        {
            this.integers[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return this.integers.TryGetValue(name, out value) ? value : 0;
        }

        public void SetBool(string name, bool value)
        {
            this.bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return this.bools.TryGetValue(name, out value) && value;
        }

        /// <summary>
        /// Sets the trigger until a transition uses it.
        /// </summary>
        public void SetTrigger(string name)
        {
            this.triggers.Add(name);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            this.layerWeights[layerIndex] = weight;
        }

        /// <summary>
        /// Moves the current state to that point of its length (0 start, 1 end).
        /// </summary>
        public void ForceStateNormalizedTime(float normalizedTime)
        {
            this.normalizedTime = normalizedTime;
        }

        /// <summary>
        /// The state the layer is in: none has a name, as no state machine runs.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(this.normalizedTime);
        }

        /// <summary>
        /// The state the layer is moving to: none, as no transition runs.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(0f);
        }
    }
}
