using System;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Sent by the cursor target service when the set of highlighted targets changes.
    /// </summary>
    public class CursorTargetHighlightChangeEventArgs : EventArgs
    {
        public CursorTargetHighlightChangeEventArgs(CursorTarget[] hoveredCursorTargets, CursorTarget[] highlightedCursorTargets)
        {
            this.HoveredCursorTargets = hoveredCursorTargets;
            this.HighlightedCursorTargets = highlightedCursorTargets;
        }

        public CursorTarget[] HoveredCursorTargets { get; private set; }

        public CursorTarget[] HighlightedCursorTargets { get; private set; }
    }
}
