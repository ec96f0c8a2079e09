using UnityEngine;

/// <summary>
/// An image stretched over its element as StretchMode says.
/// </summary>
public class AgePrimitiveImage : AgePrimitive
{
    public Texture2D Image;

    public bool FlipVertical;

    public AgeImageStretchMode StretchMode;
}
