using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An active booster: a simulation object under its target (the empire or one of its cities) that holds the
/// descriptors of its definition's effects, with the turns it has left as its RemainingTime property.
/// </summary>
public class Booster : SimulationObjectWrapper, IGameEntity, IDescriptorEffectProvider
{
	public Booster(BoosterDefinition boosterDefinition, GameEntityGUID guid, SimulationObjectWrapper target, global::Empire empire)
		: base("Booster#" + guid)
	{
		this.BoosterDefinition = boosterDefinition;
		this.GUID = guid;
		this.Target = target;
		this.Empire = empire;
		base.SetPropertyBaseValue(SimulationProperties.RemainingTime, (float)boosterDefinition.Duration);
	}

	public BoosterDefinition BoosterDefinition { get; private set; }

	public global::Empire Empire { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	/// <summary>
	/// The empire or city the booster applies to (its simulation parent while active).
	/// </summary>
	public SimulationObjectWrapper Target { get; internal set; }

	/// <summary>
	/// The target type of the booster definition of that name (Empire when the definition is unknown).
	/// </summary>
	public static BoosterDefinition.TargetType GetTargetType(string boosterDefinitionName)
	{
		IDatabase<BoosterDefinition> boosterDefinitions = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		if (boosterDefinitions != null && boosterDefinitions.TryGetValue(boosterDefinitionName, out boosterDefinition))
		{
			return boosterDefinition.Target;
		}

		return BoosterDefinition.TargetType.Empire;
	}

	/// <summary>
	/// Whether every prerequisite of the effect holds for the empire.
	/// </summary>
	public static bool CheckPrerequisites(BoosterEffect boosterEffect, global::Empire empire)
	{
		if (boosterEffect.Prerequisites == null)
		{
			return true;
		}

		for (int index = 0; index < boosterEffect.Prerequisites.Length; index++)
		{
			if (!boosterEffect.Prerequisites[index].Check(empire.SimulationObject))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Puts the booster under its target with the descriptors of the effects whose prerequisites hold.
	/// </summary>
	public void Activate()
	{
		if (this.BoosterDefinition.Effects != null)
		{
			for (int index = 0; index < this.BoosterDefinition.Effects.Length; index++)
			{
				BoosterEffect effect = this.BoosterDefinition.Effects[index];
				if (effect.SimulationDescriptors == null || !Booster.CheckPrerequisites(effect, this.Empire))
				{
					continue;
				}

				for (int descriptorIndex = 0; descriptorIndex < effect.SimulationDescriptors.Length; descriptorIndex++)
				{
					if (effect.SimulationDescriptors[descriptorIndex] != null)
					{
						base.AddDescriptor(effect.SimulationDescriptors[descriptorIndex], true);
					}
				}
			}
		}

		this.Target.AddChild(base.SimulationObject);
		this.Target.Refresh(false);
	}

	public void Deactivate()
	{
		this.Target.RemoveChild(base.SimulationObject);
		this.Target.Refresh(false);
	}

	/// <summary>
	/// The booster's effects, as the empire screen lists them: the descriptors it holds (those whose prerequisites held).
	/// </summary>
	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get { return this.BoosterDefinition.DefaultClass; }
	}

	System.Collections.Generic.IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return base.SimulationObject.DescriptorHolders.ConvertAll(holder => holder.Descriptor);
	}
}
