using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A stance of a unit body: the items shown attached to the unit's slots while its prerequisites (simulation paths
/// on the unit) hold.
/// </summary>
public class UnitBodyStance
{
	[XmlElement("SimulationPathPrerequisite")]
	public SimulationPathPrerequisite[] SimulationPathPrerequisites { get; set; }

	[XmlElement("Attachment")]
	public UnitBodyStance.Attachment[] Attachments { get; set; }

	/// <summary>
	/// What is shown on the unit's child object tagged with the slot name: a world entity mapping, at a scale.
	/// </summary>
	public class Attachment
	{
		public Attachment()
		{
			this.Scale = 1f;
		}

		[XmlAttribute("Slot")]
		public string Slot { get; set; }

		[XmlAttribute("Mapping")]
		public string Mapping { get; set; }

		[XmlAttribute("Scale")]
		public float Scale { get; set; }
	}
}
