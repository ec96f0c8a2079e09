using System;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Sent by the cursor service when the current cursor changes.
    /// </summary>
    public class CursorChangeEventArgs : EventArgs
    {
        public CursorChangeEventArgs(Cursor lastCursor, Cursor currentCursor)
        {
            this.LastCursor = lastCursor;
            this.CurrentCursor = currentCursor;
        }

        public Cursor LastCursor { get; private set; }

        public Cursor CurrentCursor { get; private set; }
    }
}
