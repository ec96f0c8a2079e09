// Stands in for the engine's UnityEngine.Coroutine and its coroutine scheduler. A coroutine runs at once to its
// first yield, then EngineLoop resumes it: null (or any other value) in the next frame after Update,
// WaitForSeconds once Time.time has reached the delay, WaitForEndOfFrame after LateUpdate, a nested IEnumerator
// (started as a coroutine of its own) or a Coroutine when that one ends. An exception in a coroutine propagates.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A coroutine started by MonoBehaviour.StartCoroutine; yield it to wait for its end.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        private static bool inEndOfFrame;

        private readonly MonoBehaviour owner;

        private readonly IEnumerator routine;

        private readonly string methodName;

        private readonly List<Coroutine> waiters = new List<Coroutine>();

        private bool done;

        private int resumeFrame;

        private double resumeTime;

        private bool atEndOfFrame;

        private Coroutine awaited;

        private Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            Coroutine.Running.Add(this);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine coroutine = new Coroutine(owner, routine, methodName);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>
        /// Stops the owner's coroutines started by that method name, or all of them when the name is null.
        /// </summary>
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine coroutine in Coroutine.Running)
            {
                if (object.ReferenceEquals(coroutine.owner, owner) && (methodName == null || coroutine.methodName == methodName))
                {
                    coroutine.done = true;
                }
            }
        }

        internal void Stop()
        {
            this.done = true;
        }

        /// <summary>
        /// Resumes the coroutines whose wait is over: those waiting for the end of the frame, or the others.
        /// </summary>
        internal static void ResumeAll(bool endOfFrame)
        {
            Coroutine.inEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine coroutine in Coroutine.Running.ToArray())
                {
                    if (!coroutine.done && coroutine.awaited == null && coroutine.atEndOfFrame == endOfFrame && Time.frameCount >= coroutine.resumeFrame && Time.Elapsed + 1e-9 >= coroutine.resumeTime)
                    {
                        // As the engine does, a coroutine that throws is logged and stops; the frame goes on.
                        try
                        {
                            coroutine.Step();
                        }
                        catch (Exception exception)
                        {
                            Debug.LogError(exception);
                        }
                    }
                }
            }
            finally
            {
                Coroutine.inEndOfFrame = false;
                Coroutine.Running.RemoveAll(coroutine => coroutine.done);
            }
        }

        private void Step()
        {
            try
            {
                if (!this.routine.MoveNext())
                {
                    this.Finish();
                    return;
                }
            }
            catch
            {
                this.done = true;
                throw;
            }

            object current = this.routine.Current;
            this.resumeFrame = Time.frameCount + 1;
            this.resumeTime = 0;
            this.atEndOfFrame = current is WaitForEndOfFrame;
            if (this.atEndOfFrame && !Coroutine.inEndOfFrame)
            {
                this.resumeFrame = Time.frameCount;
            }

            WaitForSeconds wait = current as WaitForSeconds;
            if (wait != null)
            {
                this.resumeTime = Time.Elapsed + wait.Seconds;
            }

            IEnumerator nested = current as IEnumerator;
            Coroutine child = nested != null ? new Coroutine(this.owner, nested, null) : current as Coroutine;
            if (child != null && !child.done)
            {
                this.awaited = child;
                child.waiters.Add(this);
                if (nested != null)
                {
                    child.Step();
                }
            }
        }

        private void Finish()
        {
            this.done = true;
            foreach (Coroutine waiter in this.waiters)
            {
                if (!waiter.done && waiter.awaited == this)
                {
                    waiter.awaited = null;
                    waiter.Step();
                }
            }
        }
    }
}
