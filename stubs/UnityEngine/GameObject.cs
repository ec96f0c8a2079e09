// Stands in for the engine's UnityEngine.GameObject: an object in the scene that holds a Transform and components.
// Activation sends Awake/OnEnable/OnDisable to its MonoBehaviours as the engine does; Instantiate clones it with its
// components (their serialized fields) and children.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene holding a Transform and components.
    /// </summary>
    public sealed class GameObject : Object
    {
        /// <summary>
        /// Every GameObject not yet destroyed, in creation order.
        /// </summary>
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();

        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            this.transform = new Transform();
            this.transform.gameObject = this;
            this.Components.Add(this.transform);
            GameObject.All.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return this.active; }
        }

        public bool activeInHierarchy
        {
            get { return this.active && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        public int layer { get; set; }

        /// <summary>
        /// The GameObject itself, as for a component.
        /// </summary>
        public GameObject gameObject
        {
            get { return this; }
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

        public void SetActive(bool value)
        {
            if (value == this.active)
            {
                return;
            }

            bool wasActive = this.activeInHierarchy;
            this.active = value;
            if (wasActive != this.activeInHierarchy)
            {
                this.OnActiveInHierarchyChanged(!wasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds a component of the type (first the components it requires); a MonoBehaviour gets Awake and
        /// OnEnable at once when the GameObject is active.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (this.GetComponent(requirement.Type) == null)
                {
                    this.AddComponent(requirement.Type);
                }
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            this.Attach(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && this.activeInHierarchy)
            {
                behaviour.Activate();
            }

            return component;
        }

        /// <summary>
        /// Adds a component whose class has that name, looked up in the loaded assemblies.
        /// </summary>
        public Component AddComponent(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if ((type.Name == className || type.FullName == className) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        return this.AddComponent(type);
                    }
                }
            }

            Debug.LogError("AddComponent: the class '" + className + "' could not be found.");
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)this.GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return this.Components.Find(component => type.IsInstanceOfType(component));
        }

        public Component GetComponent(string type)
        {
            return this.Components.Find(component => component.GetType().Name == type);
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            this.Collect(found, true, false);
            return found.ToArray();
        }

        /// <summary>
        /// The first component of the type on this active GameObject or its active descendants, depth first.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = this.GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return this.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            this.Collect(found, includeInactive, true);
            return found.ToArray();
        }

        public void SendMessage(string methodName)
        {
            this.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            this.SendMessage(methodName, null, options);
        }

        /// <summary>
        /// Calls the method of that name (of any access level, with no parameter or the one value) on every
        /// MonoBehaviour of this GameObject; an inactive GameObject receives nothing.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!this.activeInHierarchy)
            {
                return;
            }

            bool received = false;
            foreach (Component component in this.Components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && behaviour.TrySendMessage(methodName, value))
                {
                    received = true;
                }
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Clones the hierarchy of the source GameObject and answers the clone of the original (the source or
        /// one of its components). References between the cloned objects point at the clones.
        /// </summary>
        internal static Object Clone(GameObject source, Object original)
        {
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject clone = source.CloneHierarchy(clones);
            foreach (KeyValuePair<Object, Object> pair in clones)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    SerializedCopy.CopyFields(pair.Key, pair.Value, clones);
                }
            }

            clone.name = source.name + "(Clone)";
            clone.transform.position = source.transform.position;
            clone.transform.rotation = source.transform.rotation;
            if (clone.activeInHierarchy)
            {
                clone.OnActiveInHierarchyChanged(true);
            }

            return clones[original];
        }

        internal override void TearDown()
        {
            for (int index = this.transform.childCount - 1; index >= 0; index--)
            {
                this.transform.GetChild(index).gameObject.DestroyNow();
            }

            for (int index = this.Components.Count - 1; index >= 0; index--)
            {
                this.Components[index].DestroyNow();
            }

            this.transform.Detach();
            GameObject.All.Remove(this);
        }

        /// <summary>
        /// Sends OnEnable (after Awake the first time) or OnDisable to the MonoBehaviours of this GameObject and of
        /// its descendants that are active themselves.
        /// </summary>
        internal void OnActiveInHierarchyChanged(bool nowActive)
        {
            foreach (Component component in this.Components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour)
                {
                    if (nowActive)
                    {
                        behaviour.Activate();
                    }
                    else
                    {
                        behaviour.Deactivate();
                    }
                }
            }

            for (int index = 0; index < this.transform.childCount; index++)
            {
                GameObject child = this.transform.GetChild(index).gameObject;
                if (child.active)
                {
                    child.OnActiveInHierarchyChanged(nowActive);
                }
            }
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            this.Components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                MonoBehaviour.Live.Add(behaviour);
            }
        }

        private void Collect<T>(List<T> found, bool includeInactive, bool recurse) where T : Component
        {
            if (!includeInactive && !this.activeInHierarchy)
            {
                return;
            }

            foreach (Component component in this.Components)
            {
                T match = component as T;
                if (match != null)
                {
                    found.Add(match);
                }
            }

            for (int index = 0; recurse && index < this.transform.childCount; index++)
            {
                this.transform.GetChild(index).gameObject.Collect(found, includeInactive, true);
            }
        }

        private GameObject CloneHierarchy(Dictionary<Object, Object> clones)
        {
            GameObject clone = new GameObject(this.name);
            clone.active = this.active;
            clone.layer = this.layer;
            clone.transform.localPosition = this.transform.localPosition;
            clone.transform.localRotation = this.transform.localRotation;
            clone.transform.localScale = this.transform.localScale;
            clones[this] = clone;
            clones[this.transform] = clone.transform;
            foreach (Component component in this.Components)
            {
                if (component != this.transform)
                {
                    Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                    clone.Attach(copy);
                    clones[component] = copy;
                }
            }

            for (int index = 0; index < this.transform.childCount; index++)
            {
                GameObject child = this.transform.GetChild(index).gameObject.CloneHierarchy(clones);
                child.transform.Attach(clone.transform);
            }

            return clone;
        }
    }
}
