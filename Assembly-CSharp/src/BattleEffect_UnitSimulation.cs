/*
 * Adds the simulation descriptors named by its references to the target unit on apply, and removes
 * the same descriptors on removal. Both methods resolve each reference through the
 * SimulationDescriptor database and skip any that come back null. Removal runs the base removal
 * first, then touches descriptors only when the target holds a unit.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class BattleEffect_UnitSimulation : BattleEffect
{
	public BattleEffect_UnitSimulation()
	{
		// Make this effect works only for duration = 1
		// each time this will be the session where the behaviour is applied to unit
		this.Duration = 1;
	}

	[XmlElement("SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences
	{
		get;
		set;
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		var descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

		if (this.SimulationDescriptorReferences == null)
			return;


		for (var index = 0; index < this.SimulationDescriptorReferences.Length; index++) {
			var descriptorReference = this.SimulationDescriptorReferences [index];
			// A null result is skipped below, so a reference that resolves to nothing adds
			// nothing.
			SimulationDescriptor descriptor = descriptorDatabase.GetValue (descriptorReference);
			if (descriptor == null)
			{
				continue;
			}

			battleEffectContext.Target.Unit.AddDescriptor(descriptor, false);
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}

		// Base removal runs before the unit check, so it happens even when the target has no unit.
		base.RemoveEffect(battleEffectContext);

		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}

		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

		if (this.SimulationDescriptorReferences == null)
		{
			return;
		}
		
		for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
		{
			SimulationDescriptorReference descriptorReference = this.SimulationDescriptorReferences[i];
			// Removal resolves the same references as apply, so editing the list while the effect
			// is active leaves earlier descriptors on the unit.
			SimulationDescriptor descriptor = descriptorDatabase.GetValue(descriptorReference);
			if (descriptor == null)
			{
				continue;
			}

			battleEffectContext.Target.Unit.RemoveDescriptor(descriptor);
		}

	}
}
