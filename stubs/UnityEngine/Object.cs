// Stands in for the engine's UnityEngine.Object: the base of every engine object. Destroy is deferred to the
// end of the frame (EngineLoop), as the engine does; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private static readonly List<Object> pendingDestroys = new List<Object>();

        private static int lastInstanceID;

        private int instanceID = ++Object.lastInstanceID;

        private string objectName;

        private bool destroying;

        internal bool destroyed;

        /// <summary>
        /// The name of the object; a component shares the name of its GameObject.
        /// </summary>
        public string name
        {
            get
            {
                Component component = this as Component;
                return component != null ? component.gameObject.name : this.objectName;
            }

            set
            {
                Component component = this as Component;
                if (component != null)
                {
                    component.gameObject.name = value;
                }
                else
                {
                    this.objectName = value;
                }
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xIsNull = (object)x == null || x.destroyed;
            bool yIsNull = (object)y == null || y.destroyed;
            if (xIsNull || yIsNull)
            {
                return xIsNull && yIsNull;
            }

            return object.ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return (object)exists != null && !exists.destroyed;
        }

        /// <summary>
        /// Clones a GameObject with its components and children (a component: its GameObject, answering the
        /// clone's matching component), or any other object member by member. The clone is named "(Clone)".
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The thing you want to instantiate is null.");
            }

            GameObject gameObject = original as GameObject;
            Component component = original as Component;
            if (gameObject == null && component == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.instanceID = ++Object.lastInstanceID;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            return GameObject.Clone(gameObject ?? component.gameObject, original);
        }

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj && !Object.pendingDestroys.Contains(obj))
            {
                Object.pendingDestroys.Add(obj);
            }
        }

        public static void DestroyObject(Object obj)
        {
            Object.Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            Object.DestroyImmediate(obj);
        }

        /// <summary>
        /// Keeps a root GameObject (or the GameObject of a component) when a level loads; no level loads in this
        /// player, so it only checks, as the engine does, that the object is a root.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Component component = target as Component;
            GameObject gameObject = component != null ? component.gameObject : target as GameObject;
            if (gameObject != null && gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            }
        }

        /// <summary>
        /// The first component of the type on an active GameObject, or null.
        /// </summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject gameObject in GameObject.All)
            {
                Component found = gameObject.activeInHierarchy ? gameObject.GetComponent(type) : null;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public int GetInstanceID()
        {
            return this.instanceID;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null)
            {
                return false;
            }

            return this == otherObject;
        }

        public override int GetHashCode()
        {
            return this.instanceID;
        }

        public override string ToString()
        {
            return this.name + " (" + this.GetType().FullName + ")";
        }

        /// <summary>
        /// Runs the destroys that Destroy deferred to the end of the frame.
        /// </summary>
        internal static void DestroyPending()
        {
            for (int index = 0; index < Object.pendingDestroys.Count; index++)
            {
                Object.DestroyImmediate(Object.pendingDestroys[index]);
            }

            Object.pendingDestroys.Clear();
        }

        internal static void ClearPending()
        {
            Object.pendingDestroys.Clear();
        }

        internal void DestroyNow()
        {
            if (this.destroying || this.destroyed)
            {
                return;
            }

            this.destroying = true;
            this.TearDown();
            this.destroyed = true;
        }

        /// <summary>
        /// What destroying the object does besides marking it destroyed.
        /// </summary>
        internal virtual void TearDown()
        {
        }
    }
}
