using UnityEngine;

/// <summary>
/// An area that captures the mouse: dragging in it sends OnDragMovedMethod to OnDragMovedObject with the move.
/// </summary>
public class AgeControlMouseCaptureArea : AgeControl
{
    public string OnDragMovedMethod;

    public GameObject OnDragMovedObject;

    public void DragMoved(Vector2 move)
    {
        if (this.IsEnabled() && this.OnDragMovedObject != null && !string.IsNullOrEmpty(this.OnDragMovedMethod))
        {
            this.OnDragMovedObject.SendMessage(this.OnDragMovedMethod, move, SendMessageOptions.DontRequireReceiver);
        }
    }
}
