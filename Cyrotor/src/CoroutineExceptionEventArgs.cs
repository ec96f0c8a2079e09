using System;

namespace Cyrotor
{
    /// <summary>
    /// Tells a coroutine's exception handler which exception ended the coroutine.
    /// </summary>
    public class CoroutineExceptionEventArgs : EventArgs
    {
        public CoroutineExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
