using UnityEngine;

/// <summary>
/// An element the mouse acts on. Its interaction state (hover, on) is told to the colour switches of its element;
/// Click does what a click does (the subclasses activate, switch...); the engine stand-in has no mouse, so the
/// code (and the tests) call Click.
/// </summary>
public class AgeControl : MonoBehaviour
{
    /// <summary>
    /// Whether the control takes every key while it has the focus (a text field).
    /// </summary>
    public bool IsKeyExclusive;

    [SerializeField]
    protected AgeControl.AgeControlInteractionState InteractionState = new AgeControl.AgeControlInteractionState();

    public AgeTransform AgeTransform
    {
        get { return this.GetComponent<AgeTransform>(); }
    }

    public virtual void MouseEnter(Vector2 cursor)
    {
        if (this.AgeTransform != null && this.AgeTransform.NoOverroll)
        {
            return;
        }

        for (AgeTransform element = this.AgeTransform; element != null; element = element.GetParent())
        {
            if (!element.CoversMouse)
            {
                return;
            }
        }

        AgeManager.Instance.ActiveControl = this;
        this.InteractionState.Hover = true;
        this.NotifyChange(this.InteractionState);
    }

    public virtual void MouseLeave(Vector2 cursor)
    {
        if (AgeManager.Instance.ActiveControl == this)
        {
            AgeManager.Instance.ActiveControl = null;
        }

        this.InteractionState.Hover = false;
        this.NotifyChange(this.InteractionState);
    }

    public virtual void MouseDown(AgeMouseEventData mouseEventData)
    {
        AgeManager.Instance.FocusedControl = this;
    }

    /// <summary>
    /// A click on the control (when its element is enabled): it takes the focus; subclasses act.
    /// </summary>
    public virtual void Click()
    {
        AgeManager.Instance.FocusedControl = this;
    }

    /// <summary>
    /// Tells the colour switches of the element and its children the interaction state.
    /// </summary>
    public void NotifyChange(AgeControl.AgeControlInteractionState state)
    {
        foreach (AgeModifierColorSwitch colorSwitch in this.GetComponentsInChildren<AgeModifierColorSwitch>())
        {
            colorSwitch.OnUpdateInteraction(state);
        }
    }

    /// <summary>
    /// Whether the control takes clicks: its element and every parent element are enabled and visible.
    /// </summary>
    protected bool IsEnabled()
    {
        for (AgeTransform ageTransform = this.AgeTransform; ageTransform != null; ageTransform = ageTransform.GetParent())
        {
            if (!ageTransform.Enable || !ageTransform.Visible)
            {
                return false;
            }
        }

        return true;
    }

    protected void Send(GameObject target, string method)
    {
        if (target != null && !string.IsNullOrEmpty(method))
        {
            target.SendMessage(method, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Whether the mouse is over the control and whether it is on (a toggle's state).
    /// </summary>
    [System.Serializable]
    public struct AgeControlInteractionState
    {
        public bool Hover;

        public bool On;
    }
}
