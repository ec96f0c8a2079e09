using System.Xml.Serialization;

/// <summary>
/// Maps a biome type of the world to the weighted simulation layers (descriptor names) that its tiles give.
/// </summary>
public class BiomeTypeMapping : DatatableElement
{
	public BiomeTypeMapping()
	{
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }
}
