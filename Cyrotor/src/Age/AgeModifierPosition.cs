/// <summary>
/// Animates the position and size of its element (each only when its Animate flag is set).
/// </summary>
public class AgeModifierPosition : AgeModifier
{
    /// <summary>
    /// Each Animate flag gates one value; a value whose flag is clear is never written here and
    /// keeps whatever it has.
    /// </summary>
    public bool AnimateX;

    public bool AnimateY;

    public bool AnimateWidth;

    public bool AnimateHeight;

    public float StartX;

    public float EndX;

    public float StartY;

    public float EndY;

    public float StartWidth;

    public float EndWidth;

    public float StartHeight;

    public float EndHeight;

    /// <summary>
    /// Each flagged value is lerped from its start to its end, e.g. StartX 0, EndX 100 at ratio
    /// 0.25 gives X 25; a reversed run passes ratios from 1 down to 0.
    /// </summary>
    public override void Apply(float ratio)
    {
        // Read once, as the property calls GetComponent on each use.
        AgeTransform ageTransform = this.AgeTransform;
        if (this.AnimateX)
        {
            ageTransform.X = AgeModifier.Lerp(this.StartX, this.EndX, ratio);
        }

        if (this.AnimateY)
        {
            ageTransform.Y = AgeModifier.Lerp(this.StartY, this.EndY, ratio);
        }

        if (this.AnimateWidth)
        {
            ageTransform.Width = AgeModifier.Lerp(this.StartWidth, this.EndWidth, ratio);
        }

        if (this.AnimateHeight)
        {
            ageTransform.Height = AgeModifier.Lerp(this.StartHeight, this.EndHeight, ratio);
        }
    }
}
