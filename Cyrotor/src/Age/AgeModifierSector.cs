/// <summary>
/// Animates the minimum angle of its element's sector from StartMinAngle to EndMinAngle.
/// </summary>
public class AgeModifierSector : AgeModifier
{
    public float StartMinAngle;

    public float EndMinAngle;

    public override void Apply(float ratio)
    {
        AgePrimitiveSector sector = this.GetComponent<AgePrimitiveSector>();
        if (sector != null)
        {
            sector.MinAngle = AgeModifier.Lerp(this.StartMinAngle, this.EndMinAngle, ratio);
        }
    }
}
