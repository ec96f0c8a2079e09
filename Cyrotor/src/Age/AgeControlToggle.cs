using UnityEngine;

/// <summary>
/// A toggle: a click switches State and sends OnSwitchMethod to OnSwitchObject with the toggle's GameObject,
/// whose OnSwitchData/OnSwitchDataObject the receiver reads. Setting State sends nothing.
/// </summary>
public class AgeControlToggle : AgeControl
{
    public string OnSwitchMethod;

    public GameObject OnSwitchObject;

    public string OnSwitchData;

    public object OnSwitchDataObject;

    public bool State
    {
        get
        {
            return this.InteractionState.On;
        }

        set
        {
            this.InteractionState.On = value;
            this.NotifyChange(this.InteractionState);
        }
    }

    public override void Click()
    {
        if (this.IsEnabled())
        {
            base.Click();
            this.Switch();
        }
    }

    public void Switch()
    {
        if (this.IsEnabled())
        {
            this.State = !this.State;
            this.Send(this.OnSwitchObject, this.OnSwitchMethod);
        }
    }
}
