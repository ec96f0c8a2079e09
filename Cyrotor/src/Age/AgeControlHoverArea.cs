/// <summary>
/// An area that tells whether the mouse is over it.
/// </summary>
public class AgeControlHoverArea : AgeControl
{
    public bool Hovered
    {
        get { return this.InteractionState.Hover; }
    }
}
