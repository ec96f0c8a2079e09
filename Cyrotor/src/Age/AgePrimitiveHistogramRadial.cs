/// <summary>
/// A radial histogram: one sector a value, side by side around the circle from StartAngle (degrees).
/// </summary>
public class AgePrimitiveHistogramRadial : AgePrimitive
{
    public float[] Values = new float[0];

    public float StartAngle;
}
