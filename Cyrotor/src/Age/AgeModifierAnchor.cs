/// <summary>
/// Animates the left and right pixel offsets of its element (each only when its Animate flag is set).
/// </summary>
public class AgeModifierAnchor : AgeModifier
{
    public bool AnimateLeftOffset;

    public bool AnimateRightOffset;

    public float StartLeftOffset;

    public float EndLeftOffset;

    public float StartRightOffset;

    public float EndRightOffset;

    public override void Apply(float ratio)
    {
        if (this.AnimateLeftOffset)
        {
            this.AgeTransform.PixelOffsetLeft = AgeModifier.Lerp(this.StartLeftOffset, this.EndLeftOffset, ratio);
        }

        if (this.AnimateRightOffset)
        {
            this.AgeTransform.PixelOffsetRight = AgeModifier.Lerp(this.StartRightOffset, this.EndRightOffset, ratio);
        }
    }
}
