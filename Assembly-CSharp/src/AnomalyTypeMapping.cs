using System.Xml.Serialization;

/// <summary>
/// Maps an anomaly type of the world to the weighted simulation layers (descriptor names) that its tiles give.
/// </summary>
public class AnomalyTypeMapping : DatatableElement
{
	public static readonly Cyrotor.StaticString ReadOnlyCategory = "AnomalyTypeMapping";

	public AnomalyTypeMapping()
	{
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }
}
