// Stands in for the engine's UnityEngine.MonoBehaviour: the base of scripted components (skeleton).
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base of scripted components: messages and coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return null;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return null;
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return null;
        }

        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines()
        {
        }
    }
}
