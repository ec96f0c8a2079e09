// Stands in for the engine's UnityEngine.Animator (Mecanim). No animation plays: the state machine assets do not ship,
// so no layer is ever in a named state. The parameters the code sets, the layer weights and the forced state time are
// held; a clone starts from none, as the engine's does.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs an animator state machine on its GameObject, driven by named parameters.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private Parameters parameters;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// A controller has at least its base layer; no controller, no layer.
        /// </summary>
        public int layerCount
        {
            get { return this.runtimeAnimatorController != null ? 1 : 0; }
        }

        /// <summary>
        /// The parameters of this animator; Instantiate copies the field, so a clone makes its own.
        /// </summary>
        private Parameters Values
        {
            get
            {
                if (this.parameters == null || this.parameters.Owner != this)
                {
                    this.parameters = new Parameters(this);
                }

                return this.parameters;
            }
        }

        public void SetFloat(string name, float value)
        {
            this.Values.Floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return this.Values.Floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetInteger(string name, int value)
        {
            this.Values.Integers[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return this.Values.Integers.TryGetValue(name, out value) ? value : 0;
        }

        public void SetBool(string name, bool value)
        {
            this.Values.Bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return this.Values.Bools.TryGetValue(name, out value) && value;
        }

        /// <summary>
        /// Sets the trigger until a transition uses it.
        /// </summary>
        public void SetTrigger(string name)
        {
            this.Values.Triggers.Add(name);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            this.Values.LayerWeights[layerIndex] = weight;
        }

        /// <summary>
        /// Moves the current state to that point of its length (0 start, 1 end).
        /// </summary>
        public void ForceStateNormalizedTime(float normalizedTime)
        {
            this.Values.NormalizedTime = normalizedTime;
        }

        /// <summary>
        /// The state the layer is in: none has a name, as no state machine runs.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(null, this.Values.NormalizedTime);
        }

        /// <summary>
        /// The state the layer is moving to: none, as no transition runs.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(null, 0f);
        }

        /// <summary>
        /// The values that the code sets on an animator.
        /// </summary>
        private sealed class Parameters
        {
            public readonly Animator Owner;

            public readonly Dictionary<string, float> Floats = new Dictionary<string, float>();

            public readonly Dictionary<string, int> Integers = new Dictionary<string, int>();

            public readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();

            public readonly HashSet<string> Triggers = new HashSet<string>();

            public readonly Dictionary<int, float> LayerWeights = new Dictionary<int, float>();

            public float NormalizedTime;

            public Parameters(Animator owner)
            {
                this.Owner = owner;
            }
        }
    }
}
