using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity
{
    /// <summary>
    /// A coroutine that a behaviour steps once a frame (StartCoroutine), or that its owner steps by hand
    /// (Run); an exception goes to the handler and is kept in LastException.
    /// </summary>
    public class UnityCoroutine : Cyrotor.Coroutine
    {
        public UnityCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null) : base(enumerator, exceptionHandler)
        {
        }

        /// <summary>
        /// Runs the coroutine to its first yield, then one step a frame on the behaviour until it ends.
        /// </summary>
        public static UnityCoroutine StartCoroutine(MonoBehaviour owner, IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
        {
            UnityCoroutine coroutine = new UnityCoroutine(enumerator, exceptionHandler);
            coroutine.Run();
            if (!coroutine.IsFinished)
            {
                owner.StartCoroutine(coroutine.Step());
            }
            return coroutine;
        }

        private IEnumerator Step()
        {
            while (!this.IsFinished)
            {
                yield return null;
                this.Run();
            }
        }
    }
}
