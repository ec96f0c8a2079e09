using UnityEngine;

/// <summary>
/// A mouse event given to a control: the cursor and the button.
/// </summary>
public class AgeMouseEventData
{
    public Vector2 Cursor;

    public AgeMouseEventData.MouseButtonId MouseButtonIndex;

    public enum MouseButtonId
    {
        LeftMouseButton,
        RightMouseButton,
        MiddleMouseButton,
    }
}
