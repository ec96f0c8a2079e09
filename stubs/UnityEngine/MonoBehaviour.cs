// Stands in for the engine's UnityEngine.MonoBehaviour: the base of scripted components. As the engine does, it
// finds the messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit and those
// sent by SendMessage) by reflection at any access level, inherited private ones included; a message that returns
// an IEnumerator runs as a coroutine. EngineLoop sends the per-frame ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of scripted components: messages and coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Every MonoBehaviour not yet destroyed, in the order they were added.
        /// </summary>
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methodsByType = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        [NonSerialized]
        internal bool awoken;

        [NonSerialized]
        internal bool started;

        [NonSerialized]
        private bool enableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return this.StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return this.StartCoroutine(methodName, null);
        }

        /// <summary>
        /// Runs the IEnumerator method of that name (called with the value when it takes a parameter) as a
        /// coroutine that StopCoroutine can stop by the name.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = this.FindMethod(methodName, value, true);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }

            return this.StartCoroutine((IEnumerator)this.Invoke(method, value), methodName);
        }

        /// <summary>
        /// Stops the coroutines of this behaviour started by that method name.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            Coroutine.Stop(this, methodName);
        }

        /// <summary>
        /// Stops the coroutine that StartCoroutine returned.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            Coroutine.Stop(this, null);
        }

        /// <summary>
        /// Sends a message with no parameter (Awake, Start, Update...) when the behaviour has it.
        /// </summary>
        internal void Send(string message)
        {
            this.TrySendMessage(message, null);
        }

        internal bool TrySendMessage(string methodName, object value)
        {
            MethodInfo method = this.FindMethod(methodName, value, false);
            if (method == null)
            {
                return false;
            }

            IEnumerator routine = this.Invoke(method, value) as IEnumerator;
            if (routine != null && this)
            {
                this.StartCoroutine(routine, null);
            }

            return true;
        }

        /// <summary>
        /// The GameObject became active in the hierarchy, or the behaviour was added to an active one: Awake the
        /// first time, then OnEnable when enabled.
        /// </summary>
        internal void Activate()
        {
            if (!this.awoken)
            {
                this.awoken = true;
                this.Send("Awake");
            }

            if (this && this.isEnabled && !this.enableSent && this.gameObject.activeInHierarchy)
            {
                this.enableSent = true;
                this.Send("OnEnable");
            }
        }

        /// <summary>
        /// The GameObject became inactive in the hierarchy: its coroutines stop, OnDisable when it was enabled.
        /// </summary>
        internal void Deactivate()
        {
            Coroutine.Stop(this, null);
            if (this.enableSent)
            {
                this.enableSent = false;
                this.Send("OnDisable");
            }
        }

        internal void OnEnabledChanged()
        {
            if (this.isEnabled && this.awoken && !this.enableSent && this.gameObject.activeInHierarchy)
            {
                this.enableSent = true;
                this.Send("OnEnable");
            }
            else if (!this.isEnabled && this.enableSent)
            {
                this.enableSent = false;
                this.Send("OnDisable");
            }
        }

        internal override void TearDown()
        {
            this.Deactivate();
            if (this.awoken)
            {
                this.Send("OnDestroy");
            }
            else
            {
                // A component that never awoke (a prefab's: the engine keeps a prefab as an asset, which it does not
                // destroy while the game runs) is not finalized either: its finalizer reads what its scripts set once
                // it lives in the scene.
                GC.SuppressFinalize(this);
            }

            MonoBehaviour.Live.Remove(this);
            base.TearDown();
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!this.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + this.name + "' is inactive!");
                return null;
            }

            return Coroutine.Start(this, routine, methodName);
        }

        /// <summary>
        /// The method of that name, the most derived first, that takes no parameter or one that the value fits.
        /// </summary>
        private MethodInfo FindMethod(string name, object value, bool coroutine)
        {
            Dictionary<string, MethodInfo[]> methods;
            if (!MonoBehaviour.methodsByType.TryGetValue(this.GetType(), out methods))
            {
                methods = new Dictionary<string, MethodInfo[]>();
                MonoBehaviour.methodsByType.Add(this.GetType(), methods);
            }

            MethodInfo[] candidates;
            if (!methods.TryGetValue(name, out candidates))
            {
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type type = this.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
                        {
                            found.Add(method);
                        }
                    }
                }

                candidates = found.ToArray();
                methods.Add(name, candidates);
            }

            foreach (MethodInfo method in candidates)
            {
                ParameterInfo[] parameters = method.GetParameters();
                bool fits = parameters.Length == 0 || (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value));
                if (fits && (!coroutine || typeof(IEnumerator).IsAssignableFrom(method.ReturnType)))
                {
                    return method;
                }
            }

            return null;
        }

        private object Invoke(MethodInfo method, object value)
        {
            object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { value };
            return method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }
}
