/*
 * Keeps one current cursor and the hover, highlight and selection state of cursor targets, and
 * routes mouse events between them. ChangeCursor deactivates the previous cursor, destroys it
 * unless it is static or of the requested type, makes the requested one on first use, activates it
 * and raises CursorChanged; Backup and ChangeCursorBack return to an earlier cursor. Hover stores
 * the non-null targets and recomputes the highlighted ones through the current cursor. Down, Drag
 * and Up then hand the stored hovered targets to the cursor, and a left Up ends in Select, so
 * Hover must run before the button calls for them to see the right targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the cursor and cursor target services. Each cursor lives on an engine object of its own under the
    /// manager, made the first time its type is asked for and active only while it is the current cursor. The mouse
    /// pick (the targets under the mouse) comes in through Hover, a click through Click: the engine's input in the
    /// current cursor's LateUpdate, and tests, call them as the mouse would.
    /// </summary>
    public class CursorManager : Manager, ICursorService, ICursorTargetService
    {
        /// <summary>
        /// Keyed by exact cursor type; a non-static cursor's entry is removed when it is destroyed,
        /// and an entry whose engine object is gone compares equal to null and is rebuilt.
        /// </summary>
        private readonly Dictionary<Type, Cursor> cursors = new Dictionary<Type, Cursor>();
        /// <summary>
        /// Set by Backup and cleared by the next ChangeCursorBack, so a backup is restored at most
        /// once.
        /// </summary>
        private Type backupType;
        private object[] backupParameters;

        public event EventHandler<CursorChangeEventArgs> CursorChanged;

        public event EventHandler<CursorTargetHighlightChangeEventArgs> CursorTargetHighlightChanged;

        public Cursor CurrentCursor { get; private set; }

        public Cursor LastCursor { get; private set; }

        /// <summary>
        /// Rewritten only by Hover; changing the cursor does not re-check it against the new
        /// cursor's ValidateHighlight.
        /// </summary>
        public List<CursorTarget> HighlightedCursorTargets { get; } = new List<CursorTarget>();

        public List<CursorTarget> HoveredCursorTargets { get; } = new List<CursorTarget>();

        /// <summary>
        /// Holds zero or one target, as Select clears it before adding.
        /// </summary>
        public List<CursorTarget> SelectedCursorTargets { get; } = new List<CursorTarget>();

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ICursorService>(this);
            Services.AddService<ICursorTargetService>(this);
        }

        public void Backup()
        {
            // With no current cursor an earlier backup is left as it was.
            if (this.CurrentCursor != null)
            {
                this.backupType = this.CurrentCursor.GetType();
                this.backupParameters = this.CurrentCursor.Parameters;
            }
        }

        /// <summary>
        /// Leaves the current cursor with none.
        /// </summary>
        public void ChangeCursor()
        {
            this.ChangeCursor(null);
        }

        /// <summary>
        /// Asking for the current type again deactivates and reactivates the same instance with the
        /// new parameters; a null type leaves no cursor and still raises CursorChanged.
        /// </summary>
        public void ChangeCursor(Type type, params object[] parameters)
        {
            Cursor lastCursor = this.CurrentCursor;
            if (lastCursor != null)
            {
                // Deactivated before it may be destroyed, so its OnCursorActivate(false) runs on a
                // live object; its Parameters are kept.
                lastCursor.Activate(false, null);
                // A static cursor of type A replaced by B stays cached and inactive, and going
                // back to A reuses it without running Initialize again.
                if (!lastCursor.IsStatic && lastCursor.GetType() != type)
                {
                    this.cursors.Remove(lastCursor.GetType());
                    UnityEngine.Object.Destroy(lastCursor.gameObject);
                }
            }

            Cursor cursor = null;
            // The manager is set before Initialize so OnCursorInitialize can already reach it.
            if (type != null && (!this.cursors.TryGetValue(type, out cursor) || cursor == null))
            {
                GameObject gameObject = new GameObject(type.Name);
                gameObject.transform.parent = base.transform;
                cursor = (Cursor)gameObject.AddComponent(type);
                cursor.CursorManager = this;
                this.cursors[type] = cursor;
                cursor.Initialize();
            }

            // Set before Activate so that a ChangeCursor made from within OnCursorActivate treats
            // this cursor as the one it replaces.
            this.LastCursor = lastCursor;
            this.CurrentCursor = cursor;
            if (cursor != null)
            {
                // A null parameters array becomes an empty one, so an active cursor never has null
                // Parameters.
                cursor.Activate(true, parameters ?? new object[0]);
            }

            // A cursor that changes the cursor again as it activates (an encounter's cursor to its state's) leaves the
            // listeners that change's news only.
            if (this.CursorChanged != null && this.CurrentCursor == cursor)
            {
                this.CursorChanged(this, new CursorChangeEventArgs(lastCursor, cursor));
            }
        }

        /// <summary>
        /// A backup wins over a given type. Example: Backup on A, then change to B, then C;
        /// ChangeCursorBack() goes to A, and a second call goes to C, the last cursor.
        /// </summary>
        public void ChangeCursorBack(Type type = null, params object[] parameters)
        {
            if (this.backupType != null)
            {
                type = this.backupType;
                parameters = this.backupParameters;
                this.backupType = null;
                this.backupParameters = null;
            }
            else if (type == null && this.LastCursor != null)
            {
                // LastCursor may have been destroyed; only its type and Parameters are read, and
                // ChangeCursor rebuilds it from the type.
                type = this.LastCursor.GetType();
                parameters = this.LastCursor.Parameters;
            }

            // With no backup, no type and no last cursor nothing changes.
            if (type != null)
            {
                this.ChangeCursor(type, parameters);
            }
        }

        public bool HandleCancelRequest()
        {
            return this.CurrentCursor != null && this.CurrentCursor.HandleCancelRequest();
        }

        /// <summary>
        /// The targets under the mouse: those the current cursor accepts are highlighted, the others not.
        /// </summary>
        public void Hover(params CursorTarget[] cursorTargets)
        {
            // A null array and null entries are dropped, so the hovered list never holds null.
            CursorTarget[] hovered = Array.FindAll(cursorTargets ?? new CursorTarget[0], target => target != null);
            List<CursorTarget> highlighted = new List<CursorTarget>();
            foreach (CursorTarget target in hovered)
            {
                // With no current cursor every hovered target is highlighted.
                if (this.CurrentCursor == null || this.CurrentCursor.ValidateHighlight(target))
                {
                    highlighted.Add(target);
                }
            }

            this.HoveredCursorTargets.Clear();
            this.HoveredCursorTargets.AddRange(hovered);
            // Order does not matter: the same targets in another order count as unchanged, and no
            // target, cursor or listener is told.
            bool changed = highlighted.Count != this.HighlightedCursorTargets.Count || !highlighted.TrueForAll(this.HighlightedCursorTargets.Contains);
            if (!changed)
            {
                return;
            }

            // Snapshot taken before clearing so targets that dropped out can be switched off;
            // those still highlighted get true again, which the target ignores.
            CursorTarget[] lastHighlighted = this.HighlightedCursorTargets.ToArray();
            this.HighlightedCursorTargets.Clear();
            this.HighlightedCursorTargets.AddRange(highlighted);
            foreach (CursorTarget target in lastHighlighted)
            {
                if (target != null && !highlighted.Contains(target))
                {
                    target.SetHighlighted(false);
                }
            }

            foreach (CursorTarget target in highlighted)
            {
                target.SetHighlighted(true);
            }

            if (this.CurrentCursor != null)
            {
                // The cursor gets the live list, not a copy.
                this.CurrentCursor.OnHighlightChanged(hovered, this.HighlightedCursorTargets);
            }

            if (this.CursorTargetHighlightChanged != null)
            {
                // Listeners get fresh arrays that later Hover calls do not change.
                this.CursorTargetHighlightChanged(this, new CursorTargetHighlightChangeEventArgs(hovered, highlighted.ToArray()));
            }
        }

        /// <summary>
        /// A click of the button over the targets: down and up over them, the click to the current cursor, then a
        /// left click selects the first target that the clicked cursor allows to select.
        /// </summary>
        public void Click(MouseButton mouseButton, params CursorTarget[] cursorTargets)
        {
            // Takes the same path as a real press, so a left click also selects through Up.
            this.Hover(cursorTargets);
            this.Down(mouseButton);
            this.Up(mouseButton);
        }

        public void Select(CursorTarget cursorTarget)
        {
            // Reselecting the selected target sends no SetSelected change, but OnSelectionChanged
            // still runs; null clears the selection.
            CursorTarget[] lastSelected = this.SelectedCursorTargets.ToArray();
            this.SelectedCursorTargets.Clear();
            if (cursorTarget != null)
            {
                this.SelectedCursorTargets.Add(cursorTarget);
            }

            foreach (CursorTarget target in lastSelected)
            {
                // The new target is skipped so it is not switched off and on again.
                if (target != null && target != cursorTarget)
                {
                    target.SetSelected(false);
                }
            }

            if (cursorTarget != null)
            {
                cursorTarget.SetSelected(true);
            }

            if (this.CurrentCursor != null)
            {
                this.CurrentCursor.OnSelectionChanged(this.HoveredCursorTargets.ToArray(), this.SelectedCursorTargets);
            }
        }

        internal void Down(MouseButton mouseButton)
        {
            if (this.CurrentCursor != null)
            {
                // A copy is handed over, so a handler that calls Hover does not change the array
                // it is reading.
                this.CurrentCursor.OnCursorDown(mouseButton, this.HoveredCursorTargets.ToArray());
            }
        }

        internal void Drag(MouseButton mouseButton)
        {
            if (this.CurrentCursor != null)
            {
                this.CurrentCursor.OnCursorDrag(mouseButton, this.HoveredCursorTargets.ToArray());
            }
        }

        internal void Up(MouseButton mouseButton)
        {
            // Captured once so that if OnCursorUp or OnCursorClick changes the cursor, selection
            // is still judged by the cursor that got the click.
            Cursor cursor = this.CurrentCursor;
            if (cursor == null)
            {
                return;
            }

            CursorTarget[] cursorTargets = this.HoveredCursorTargets.ToArray();
            cursor.OnCursorUp(mouseButton, cursorTargets);
            cursor.OnCursorClick(mouseButton, cursorTargets);
            if (mouseButton == MouseButton.Left)
            {
                // First hovered target, in Hover's order, that the clicked cursor accepts; hovered
                // [A, B] with A rejected selects B, and none accepted leaves the selection
                // unchanged.
                CursorTarget selected = Array.Find(cursorTargets, target => target != null && cursor.ValidateSelection(target));
                if (selected != null)
                {
                    this.Select(selected);
                }
            }
        }
    }
}
