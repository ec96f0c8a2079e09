/*
 * Describes one level of a unit skill: its skill-point cost and the simulation descriptors, parent
 * descriptors and abilities it grants, all read from XML. Descriptor references are resolved into
 * descriptors through the database on first access and cached.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class UnitSkillLevel
{
	private SimulationDescriptor[] simulationDescriptors;

	public UnitSkillLevel()
	{
	}

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Resolves the references only once; if the descriptor database is not yet available,
			// it returns null without caching, so a later read tries again.
			if (this.simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					return null;
				}
				if (this.SimulationDescriptorReferences != null)
				{
					this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
					for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
					{
						SimulationDescriptor value;
						// An unknown reference leaves null at its position, so the result keeps
						// the same length and order as the references.
						if (database.TryGetValue(this.SimulationDescriptorReferences[i], out value))
						{
							this.simulationDescriptors[i] = value;
						}
						else
						{
							this.simulationDescriptors[i] = null;
						}
					}
				}
				else
				{
					// With no references, an empty array is cached, so callers get an empty array
					// rather than null.
					this.simulationDescriptors = new SimulationDescriptor[0];
				}
			}
			return this.simulationDescriptors;
		}
	}

	[XmlAttribute("UnitSkillPointCost")]
	public int UnitSkillPointCost { get; set; }

	[XmlElement("SimulationDescriptorReference", typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlElement("ParentSimulationDescriptorReference", typeof(ParentSimulationDescriptorReference))]
	public ParentSimulationDescriptorReference[] ParentSimulationDescriptors { get; set; }

	[XmlElement("UnitAbilityReference", typeof(UnitAbilityReference))]
	public UnitAbilityReference[] UnitAbilities { get; set; }
}
