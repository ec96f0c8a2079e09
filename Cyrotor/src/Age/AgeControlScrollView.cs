/// <summary>
/// A scroll view: its Viewport (the first child element) shows part of its content (the viewport's first child),
/// which is moved within the viewport; the Reset calls scroll to an edge.
/// </summary>
public class AgeControlScrollView : AgeControl
{
    public AgeTransform Viewport
    {
        get
        {
            AgeTransform ageTransform = this.AgeTransform;
            if (ageTransform == null)
            {
                return null;
            }

            System.Collections.Generic.List<AgeTransform> children = ageTransform.GetChildren();
            return children.Count > 0 ? children[0] : ageTransform;
        }
    }

    private AgeTransform Content
    {
        get
        {
            AgeTransform viewport = this.Viewport;
            System.Collections.Generic.List<AgeTransform> children = viewport != null ? viewport.GetChildren() : null;
            return children != null && children.Count > 0 ? children[0] : null;
        }
    }

    public void ResetUp()
    {
        AgeTransform content = this.Content;
        if (content != null)
        {
            content.Y = 0f;
        }
    }

    public void ResetDown()
    {
        AgeTransform content = this.Content;
        if (content != null)
        {
            content.Y = System.Math.Min(0f, this.Viewport.Height - content.Height);
        }
    }

    public void ResetLeft()
    {
        AgeTransform content = this.Content;
        if (content != null)
        {
            content.X = 0f;
        }
    }

    /// <summary>
    /// Keeps the content's position within its bounds after its size changed.
    /// </summary>
    public void OnPositionRecomputed()
    {
        AgeTransform content = this.Content;
        if (content != null)
        {
            AgeTransform viewport = this.Viewport;
            content.X = System.Math.Min(0f, System.Math.Max(content.X, viewport.Width - content.Width));
            content.Y = System.Math.Min(0f, System.Math.Max(content.Y, viewport.Height - content.Height));
        }
    }
}
