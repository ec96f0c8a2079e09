// Stands in for the engine's UnityEngine.Behaviour: a component that can be enabled or disabled; enabling or
// disabling a MonoBehaviour sends it OnEnable or OnDisable.
namespace UnityEngine
{
    /// <summary>
    /// A component that can be enabled or disabled.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (value != this.isEnabled)
                {
                    this.isEnabled = value;
                    MonoBehaviour behaviour = this as MonoBehaviour;
                    if (behaviour != null)
                    {
                        behaviour.OnEnabledChanged();
                    }
                }
            }
        }
    }
}
