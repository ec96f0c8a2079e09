/// <summary>
/// Empty layer type that the label panel looks up by type.
/// </summary>
public class CityLabelLayer : Layer
{
}
