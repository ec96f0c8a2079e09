// Stands in for the engine's UnityEngine.Component: a part attached to a GameObject.

namespace UnityEngine
{
    /// <summary>
    /// A part attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        /// <summary>
        /// The pre-5 shortcut for GetComponent of a Renderer.
        /// </summary>
        public Renderer renderer
        {
            get { return this.GetComponent<Renderer>(); }
        }

        /// <summary>
        /// The pre-5 shortcut for GetComponent of a Collider.
        /// </summary>
        public Collider collider
        {
            get { return this.GetComponent<Collider>(); }
        }

        /// <summary>
        /// The pre-5 shortcut for GetComponent of a ParticleSystem.
        /// </summary>
        public ParticleSystem particleSystem
        {
            get { return this.GetComponent<ParticleSystem>(); }
        }

        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return this.gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>() where T : Component
        {
            return this.gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return this.gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return this.gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return this.gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName)
        {
            this.gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            this.gameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            this.gameObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            this.gameObject.SendMessage(methodName, value, options);
        }

        internal override void TearDown()
        {
            this.gameObject.Components.Remove(this);
        }
    }
}
