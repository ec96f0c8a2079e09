using UnityEngine;

/// <summary>
/// A ring sector from MinAngle to MaxAngle (degrees) between MinRadius and MaxRadius, filled with the image.
/// </summary>
public class AgePrimitiveSector : AgePrimitive
{
    public Texture2D Image;

    public float MinAngle;

    public float MaxAngle = 360f;

    public float MinRadius;

    public float MaxRadius = 1f;
}
