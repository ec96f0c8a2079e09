// Stands in for the engine's UnityEngine.GameObject: an object in the scene holding components (skeleton).
using System;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene holding components and a Transform.
    /// </summary>
    public sealed class GameObject : Object
    {
        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return this.activeSelf; }
        }

        public int layer { get; set; }

        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return null;
        }

        public Component AddComponent(Type componentType)
        {
            return null;
        }

        public Component AddComponent(string className)
        {
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return null;
        }

        public Component GetComponent(Type type)
        {
            return null;
        }

        public Component GetComponent(string type)
        {
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            return new T[0];
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return new T[0];
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return new T[0];
        }

        public void SendMessage(string methodName)
        {
        }

        public void SendMessage(string methodName, object value)
        {
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
        }

        public static GameObject Find(string name)
        {
            return null;
        }
    }
}
