/*
 * A component that keeps its own Highlighted and Selected flags, which only the cursor manager's
 * internal calls change, and raises HighlightChanged or SelectionChanged only when a flag actually
 * flips. The tooltip members give overridable defaults.
 */
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// An engine component that a cursor can point at: the cursor target service tells it when it is highlighted
    /// (under the mouse and accepted by the current cursor) or selected, and it raises the matching events.
    /// </summary>
    public class CursorTarget : Behaviour
    {
        public event EventHandler<CursorTargetEventArgs> HighlightChanged;

        public event EventHandler<CursorTargetEventArgs> SelectionChanged;

        public bool Highlighted { get; private set; }

        public bool Selected { get; private set; }

        public virtual StaticString TooltipClass
        {
            get { return StaticString.Empty; }
        }

        public virtual string TooltipContent
        {
            get { return string.Empty; }
        }

        public virtual object TooltipContext
        {
            // By default the tooltip context is the target itself.
            get { return this; }
        }

        /// <summary>
        /// Cursor.ValidateSelection also requires this to return true before the target can be
        /// selected.
        /// </summary>
        public virtual bool ValidateSelection()
        {
            return true;
        }

        /// <summary>
        /// A call with the current value does nothing, so the manager can send true again to
        /// targets already highlighted.
        /// </summary>
        internal void SetHighlighted(bool highlighted)
        {
            bool previouslyHighlighted = this.Highlighted;
            if (previouslyHighlighted != highlighted)
            {
                this.Highlighted = highlighted;
                this.OnHighlightChanged(previouslyHighlighted, highlighted);
            }
        }

        internal void SetSelected(bool selected)
        {
            bool previouslySelected = this.Selected;
            if (previouslySelected != selected)
            {
                this.Selected = selected;
                this.OnSelectionChanged(previouslySelected, selected);
            }
        }

        /// <summary>
        /// An override must call this base method for the event to be raised; the event arguments
        /// carry only the target, so handlers read Highlighted for the new state.
        /// </summary>
        protected virtual void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
        {
            if (this.HighlightChanged != null)
            {
                this.HighlightChanged(this, new CursorTargetEventArgs(this));
            }
        }

        /// <summary>
        /// As with highlighting, handlers read Selected for the new state.
        /// </summary>
        protected virtual void OnSelectionChanged(bool previouslySelected, bool selected)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new CursorTargetEventArgs(this));
            }
        }
    }
}
