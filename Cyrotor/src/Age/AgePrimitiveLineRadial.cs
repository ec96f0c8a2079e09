/// <summary>
/// A line from the centre's direction at Angle (degrees), from MinRadius to MaxRadius.
/// </summary>
public class AgePrimitiveLineRadial : AgePrimitive
{
    public float Angle;

    public float MinRadius;

    public float MaxRadius = 1f;
}
