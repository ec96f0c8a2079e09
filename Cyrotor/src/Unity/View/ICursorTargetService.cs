using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The cursor target service (given by the CursorManager): the targets under the mouse (hovered), those the
    /// current cursor highlights among them, and the selected one.
    /// </summary>
    public interface ICursorTargetService : IService
    {
        event EventHandler<CursorTargetHighlightChangeEventArgs> CursorTargetHighlightChanged;

        List<CursorTarget> HighlightedCursorTargets { get; }

        List<CursorTarget> HoveredCursorTargets { get; }

        List<CursorTarget> SelectedCursorTargets { get; }

        /// <summary>
        /// Selects the target (null clears the selection); the targets that lose or gain the selection are told.
        /// </summary>
        void Select(CursorTarget cursorTarget);
    }
}
