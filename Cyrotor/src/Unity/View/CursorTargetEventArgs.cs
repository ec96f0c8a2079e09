using System;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Sent by a cursor target when its highlight or selection changes.
    /// </summary>
    public class CursorTargetEventArgs : EventArgs
    {
        public CursorTargetEventArgs(CursorTarget cursorTarget)
        {
            this.CursorTarget = cursorTarget;
        }

        public CursorTarget CursorTarget { get; private set; }
    }
}
