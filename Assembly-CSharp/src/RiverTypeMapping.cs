using System.Xml.Serialization;

/// <summary>
/// Maps a river type of the world to the weighted simulation layers (descriptor names) that its tiles give.
/// </summary>
public class RiverTypeMapping : DatatableElement
{
	public RiverTypeMapping()
	{
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }
}
