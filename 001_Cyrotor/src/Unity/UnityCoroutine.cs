using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity
{
    /// <summary>
    /// A coroutine that an engine behaviour steps once a frame: it runs at once to its first yield, then its owner
    /// runs it on each frame until it is finished. An exception ends it and goes to the handler (or, without one, to
    /// the engine loop).
    /// </summary>
    public class UnityCoroutine : Cyrotor.Coroutine
    {
        public UnityCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
            : base(enumerator, exceptionHandler)
        {
        }

        public static UnityCoroutine StartCoroutine(MonoBehaviour owner, IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
        {
            UnityCoroutine coroutine = new UnityCoroutine(enumerator, exceptionHandler);
            coroutine.Run();
            if (!coroutine.IsFinished)
            {
                owner.StartCoroutine(coroutine.RunEachFrame());
            }

            return coroutine;
        }

        private IEnumerator RunEachFrame()
        {
            while (!this.IsFinished)
            {
                yield return null;
                this.Run();
            }
        }
    }
}
