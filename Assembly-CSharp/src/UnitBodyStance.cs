using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A look of a unit body (data of the unit body definition): it applies while its path prerequisites hold, and sets
/// the item models (mappings) attached to the unit's slots.
/// </summary>
public class UnitBodyStance
{
	[XmlElement("SimulationPathPrerequisite")]
	public SimulationPathPrerequisite[] SimulationPathPrerequisites { get; set; }

	[XmlElement("Attachment")]
	public UnitBodyStance.Attachment[] Attachments { get; set; }

	/// <summary>
	/// The mapping of the model shown on the unit's item slot, with its scale (0 keeps the model's own).
	/// </summary>
	public class Attachment
	{
		[XmlAttribute]
		public string Slot { get; set; }

		[XmlAttribute]
		public string Mapping { get; set; }

		[XmlAttribute]
		public float Scale { get; set; }
	}
}
