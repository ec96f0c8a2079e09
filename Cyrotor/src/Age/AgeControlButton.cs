using UnityEngine;

/// <summary>
/// A button: a click sends OnActivateMethod to OnActivateObject with the button's GameObject, whose
/// OnActivateData/OnActivateDataObject the receiver reads; a double click likewise with OnDoubleClick*.
/// </summary>
public class AgeControlButton : AgeControl
{
    public string OnActivateMethod;

    public GameObject OnActivateObject;

    public string OnActivateData;

    public object OnActivateDataObject;

    public string OnDoubleClickMethod;

    public GameObject OnDoubleClickObject;

    public string OnDoubleClickData;

    public override void Click()
    {
        if (this.IsEnabled())
        {
            base.Click();
            this.Activate();
        }
    }

    public void Activate()
    {
        if (this.IsEnabled())
        {
            this.Send(this.OnActivateObject, this.OnActivateMethod);
        }
    }

    public void DoubleClick()
    {
        if (this.IsEnabled())
        {
            this.Send(this.OnDoubleClickObject, this.OnDoubleClickMethod);
        }
    }
}
