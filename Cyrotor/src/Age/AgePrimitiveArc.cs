/// <summary>
/// An arc of the circle of that radius from MinAngle to MaxAngle (degrees).
/// </summary>
public class AgePrimitiveArc : AgePrimitive
{
    public float Radius;

    public float MinAngle;

    public float MaxAngle = 360f;
}
