/// <summary>
/// Animates the alpha of its element from StartAlpha to EndAlpha.
/// </summary>
public class AgeModifierAlpha : AgeModifier
{
    public float StartAlpha;

    public float EndAlpha = 1f;

    public override void Apply(float ratio)
    {
        this.AgeTransform.Alpha = AgeModifier.Lerp(this.StartAlpha, this.EndAlpha, ratio);
    }
}
