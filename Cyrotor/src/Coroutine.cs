using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor
{
    /// <summary>
    /// A coroutine that its owner steps by hand: each Run goes on until the next yield. A yielded
    /// IEnumerator is run in place, to its end, before the one that yielded it goes on.
    /// </summary>
    public class Coroutine
    {
        private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();

        private readonly EventHandler<CoroutineExceptionEventArgs> exceptionHandler;

        public Coroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
        {
            this.enumerators.Push(enumerator);
            this.exceptionHandler = exceptionHandler;
        }

        public bool IsFinished
        {
            get
            {
                return this.enumerators.Count == 0;
            }
        }

        /// <summary>
        /// The exception that ended the coroutine, if one did.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Makes a coroutine and runs it to its first yield. An exception is handed to the handler, or
        /// thrown to the caller of Run when there is none.
        /// </summary>
        public static Coroutine StartCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
        {
            Coroutine coroutine = new Coroutine(enumerator, exceptionHandler);
            coroutine.Run();
            return coroutine;
        }

        public static IEnumerator WaitForNumberOfFrames(uint numberOfFrames)
        {
            for (uint frame = 0; frame < numberOfFrames; frame++)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Waits for the seconds of game time that the frame loop drives (Game.Time), as the server's timed phases do.
        /// </summary>
        public static IEnumerator WaitForSeconds(float seconds)
        {
            double endTime = Cyrotor.Unity.Game.Game.Time + seconds;
            while (Cyrotor.Unity.Game.Game.Time < endTime)
            {
                yield return null;
            }
        }

        public void Run()
        {
            while (this.enumerators.Count > 0)
            {
                IEnumerator enumerator = this.enumerators.Peek();
                bool moved;
                try
                {
                    moved = enumerator.MoveNext();
                }
                catch (Exception exception)
                {
                    this.enumerators.Clear();
                    this.LastException = exception;
                    if (this.exceptionHandler == null)
                    {
                        throw;
                    }

                    this.exceptionHandler(this, new CoroutineExceptionEventArgs(exception));
                    return;
                }

                if (!moved)
                {
                    this.enumerators.Pop();
                    continue;
                }

                IEnumerator nested = enumerator.Current as IEnumerator;
                if (nested == null)
                {
                    return;
                }

                this.enumerators.Push(nested);
            }
        }

        public void RunUntilIsFinished()
        {
            while (!this.IsFinished)
            {
                this.Run();
            }
        }
    }
}
