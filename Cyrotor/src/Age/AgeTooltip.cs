using UnityEngine;

/// <summary>
/// The tooltip of an element: its class (which tooltip shows it), its text content and the object it describes,
/// placed about Anchor as AnchorMode says.
/// </summary>
public class AgeTooltip : MonoBehaviour
{
    public string Class;

    public string Content;

    public object ClientData;

    public AgeTransform Anchor;

    public AgeTooltipAnchorMode AnchorMode;

    public void Copy(AgeTooltip other)
    {
        this.Class = other.Class;
        this.Content = other.Content;
        this.ClientData = other.ClientData;
        this.Anchor = other.Anchor;
        this.AnchorMode = other.AnchorMode;
    }
}
