/*
 * Prerequisite driven by a simulation path built from a descriptor reference read as XML text.
 * Setting the XML property stores the reference and builds the path under a fixed research prefix.
 * Check tests a simulation object against that path and inverts the answer when Inverted is set.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class TechnologyPrerequisite : Prerequisite
{
	private SimulationPath simulationPath;

	public StaticString SimulationDescriptorReference
	{
		get;
		private set;
	}

	[XmlTextAttribute]
	public string XmlSimulationDescriptorReference
	{
		get
		{
			if (this.SimulationDescriptorReference == null)
			{
				return string.Empty;
			}
			return this.SimulationDescriptorReference.ToString();
		}
		set
		{
			this.SimulationDescriptorReference = value;
			// For a value of Foo, the path text becomes ".../EmpireTypeMajor/ClassResearch,Foo".
			this.simulationPath = new SimulationPath(string.Format("{0},{1}", ".../EmpireTypeMajor/ClassResearch", value));
		}
	}

	public override bool Check(SimulationObject simulationObject)
	{
		if (simulationObject == null)
		{
			throw new ArgumentNullException("simulationObject");
		}
		// If no reference was ever set, the check passes and Inverted is not applied.
		if (this.simulationPath == null)
		{
			return true;
		}
		bool isValid = this.simulationPath.IsSimulationObjectValid(simulationObject, 0);
		if (this.Inverted)
		{
			return !isValid;
		}
		return isValid;
	}

	public override bool Check(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		return this.Check(context.SimulationObject);
	}

	public override string ToString()
	{
		if (this.simulationPath == null)
		{
			return "Empty prerequisite";
		}
		return this.simulationPath.ToString();
	}
}
