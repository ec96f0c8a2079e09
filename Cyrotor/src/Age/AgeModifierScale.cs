/// <summary>
/// Animates the uniform scale of its element from StartScale to EndScale.
/// </summary>
public class AgeModifierScale : AgeModifier
{
    public float StartScale = 1f;

    public float EndScale = 1f;

    public override void Apply(float ratio)
    {
        this.AgeTransform.UniformScale = AgeModifier.Lerp(this.StartScale, this.EndScale, ratio);
    }
}
