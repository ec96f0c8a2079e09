using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The framework's base for engine behaviours: Awake and Start (a coroutine) are the hooks that
    /// subclasses override and call on their base.
    /// </summary>
    public class Behaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual IEnumerator Start()
        {
            yield break;
        }
    }
}
