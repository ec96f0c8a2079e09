using UnityEngine;

/// <summary>
/// A radial line from MinRadius to MaxRadius between MinAngle and MaxAngle: a click on it keeps the radius
/// clicked and sends OnLineClickMethod to OnLineClickObject with the control's GameObject.
/// </summary>
public class AgeControlSliderLineRadial : AgeControl
{
    public float MinRadius;

    public float MaxRadius = 1f;

    public float MinAngle;

    public float MaxAngle;

    public string OnLineClickMethod;

    public GameObject OnLineClickObject;

    public string OnLineClickData;

    public float ClickedRadius { get; private set; }

    public void ClickAt(float radius)
    {
        if (this.IsEnabled())
        {
            this.ClickedRadius = Mathf.Clamp(radius, this.MinRadius, this.MaxRadius);
            this.Send(this.OnLineClickObject, this.OnLineClickMethod);
        }
    }
}
