using UnityEngine;

/// <summary>
/// A slider along an arc between MinRadius and MaxRadius whose handle sits at Angle: dragging it sends
/// OnDragMethod to OnDragObject, releasing it OnReleaseMethod to OnReleaseObject, each with the slider's GameObject.
/// </summary>
public class AgeControlSliderRadial : AgeControl
{
    public float MinValue;

    public float MaxValue = 1f;

    public float Increment;

    public float CurrentValue;

    public float Angle;

    public float MinRadius;

    public float MaxRadius = 1f;

    public string OnDragMethod;

    public GameObject OnDragObject;

    public string OnDragData;

    public string OnReleaseMethod;

    public GameObject OnReleaseObject;

    public string OnReleaseData;

    /// <summary>
    /// Drags the handle to the value (within the bounds, on the increments) and releases it.
    /// </summary>
    public void DragTo(float value)
    {
        if (!this.IsEnabled())
        {
            return;
        }

        if (this.Increment > 0f)
        {
            value = this.MinValue + (Mathf.Round((value - this.MinValue) / this.Increment) * this.Increment);
        }

        this.CurrentValue = Mathf.Clamp(value, this.MinValue, this.MaxValue);
        this.Send(this.OnDragObject, this.OnDragMethod);
        this.Send(this.OnReleaseObject, this.OnReleaseMethod);
    }
}
