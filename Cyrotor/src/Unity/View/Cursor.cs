using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// A cursor: the component that the cursor service makes for a cursor type, initializes once and activates
    /// while it is the current cursor. It receives the mouse's down, drag, up and click over the targets under the
    /// mouse, decides which of them it highlights and may select, and hears when the highlight or selection changes.
    /// A static cursor is kept when another replaces it; any other is destroyed.
    /// </summary>
    public class Cursor : Behaviour
    {
        private static readonly MouseButton[] MouseButtons = new MouseButton[] { MouseButton.Left, MouseButton.Right, MouseButton.Middle };

        public Cursor()
        {
            this.AllowSelection = true;
        }

        /// <summary>
        /// The engine layers whose targets the cursor picks.
        /// </summary>
        public int LayerMask { get; set; }

        public bool IsStatic { get; set; }

        public bool IsActive { get; private set; }

        public bool AllowSelection { get; set; }

        public object[] Parameters { get; private set; }

        internal CursorManager CursorManager { get; set; }

        public virtual bool HandleCancelRequest()
        {
            return false;
        }

        /// <summary>
        /// Hands the mouse buttons read this frame on to the cursor manager, over the targets under the mouse.
        /// </summary>
        public virtual void LateUpdate()
        {
            if (!this.IsActive || this.CursorManager == null)
            {
                return;
            }

            foreach (MouseButton mouseButton in Cursor.MouseButtons)
            {
                if (UnityEngine.Input.GetMouseButtonDown((int)mouseButton))
                {
                    this.CursorManager.Down(mouseButton);
                }
                else if (UnityEngine.Input.GetMouseButtonUp((int)mouseButton))
                {
                    this.CursorManager.Up(mouseButton);
                }
                else if (UnityEngine.Input.GetMouseButton((int)mouseButton))
                {
                    this.CursorManager.Drag(mouseButton);
                }
            }
        }

        public virtual bool ValidateHighlight(CursorTarget cursorTarget)
        {
            return cursorTarget != null;
        }

        public virtual bool ValidateSelection(CursorTarget cursorTarget)
        {
            return this.AllowSelection && cursorTarget != null && cursorTarget.ValidateSelection();
        }

        internal void Activate(bool activate, object[] parameters)
        {
            this.IsActive = activate;
            this.Parameters = activate ? parameters : this.Parameters;
            base.gameObject.SetActive(activate);
            this.OnCursorActivate(activate, parameters);
        }

        internal void Initialize()
        {
            this.OnCursorInitialize();
        }

        protected internal virtual void OnCursorActivate(bool activate, params object[] parameters)
        {
        }

        protected internal virtual void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
        }

        protected internal virtual void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
        }

        protected internal virtual void OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
        }

        protected internal virtual void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
        {
        }

        protected internal virtual void OnCursorInitialize()
        {
        }

        protected internal virtual void OnHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTargets)
        {
        }

        protected internal virtual void OnSelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTargets)
        {
        }
    }
}
