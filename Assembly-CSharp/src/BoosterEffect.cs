/*
 * Holds one booster's data as read by XML serialization: prerequisites, references to simulation
 * descriptors, and resource transfers. The references become descriptors only on the first read of
 * SimulationDescriptors, which looks them up in the descriptor database and caches the result.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public class BoosterEffect
{
	public class TransferResource
	{
		[XmlAttribute]
		public string ResourceName { get; set; }
		
		[XmlAttribute]
		public int Amount { get; set; }
	}

	/// <summary>
	/// Cache for SimulationDescriptors; it stays null until there are references and the database
	/// is available.
	/// </summary>
	private SimulationDescriptor[] simulationDescriptors;

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Resolved only once, and later reads return the cached array. If the database is not
			// loaded yet, null is returned and nothing is cached, so a later read tries again.
			if (this.SimulationDescriptorReferences != null && this.simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					return null;
				}

				this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
				for (int index = 0; index < this.SimulationDescriptorReferences.Length; index++)
				{
					SimulationDescriptor descriptor;

					// A reference that is not found leaves null at its index, so entries line up
					// with SimulationDescriptorReferences; three references with the second
					// unknown give [d0, null, d2].
					if (database.TryGetValue(this.SimulationDescriptorReferences[index], out descriptor))
					{
						this.simulationDescriptors[index] = descriptor;
					}
					else
					{
						this.simulationDescriptors[index] = null;
					}
				}
			}
			return this.simulationDescriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
	
	[XmlElement]
	public TransferResource[] Transfer { get; set; }
}
