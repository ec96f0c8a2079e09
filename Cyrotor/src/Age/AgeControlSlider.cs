using UnityEngine;

/// <summary>
/// A slider from MinValue to MaxValue by Increment (shown with ValueFormat); releasing it sends OnReleaseMethod
/// to OnReleaseObject with the slider's GameObject.
/// </summary>
public class AgeControlSlider : AgeControl
{
    public float MinValue;

    public float MaxValue = 1f;

    public float Increment;

    public string ValueFormat = "0";

    public string OnReleaseMethod;

    public GameObject OnReleaseObject;

    private float currentValue;

    private bool dragged;

    /// <summary>
    /// The value, kept within the bounds and on the increments.
    /// </summary>
    public float CurrentValue
    {
        get
        {
            return this.currentValue;
        }

        set
        {
            if (this.Increment > 0f)
            {
                value = this.MinValue + (Mathf.Round((value - this.MinValue) / this.Increment) * this.Increment);
            }

            this.currentValue = Mathf.Clamp(value, this.MinValue, this.MaxValue);
        }
    }

    public override void MouseDown(AgeMouseEventData mouseEventData)
    {
        base.MouseDown(mouseEventData);
        this.dragged = mouseEventData.MouseButtonIndex == AgeMouseEventData.MouseButtonId.LeftMouseButton;
    }

    public void MouseUp(AgeMouseEventData mouseEventData)
    {
        if (this.dragged)
        {
            this.dragged = false;
            this.Send(this.OnReleaseObject, this.OnReleaseMethod);
        }
    }
}
