using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

/// <summary>
/// An empire of the game: the root of its simulation tree (empire, then its cities, then their districts), marked
/// with the empire class descriptor, of a faction, with the player controllers that post its orders.
/// </summary>
public class Empire : Cyrotor.Unity.Game.Empire, IPropertyEffectFeatureProvider, IDescriptorEffectProvider
{
	public static readonly StaticString ClassEmpireDescriptorName = "ClassEmpire";

	public Empire(StaticString name, Faction faction, int color) : base(name, color)
	{
		this.Faction = faction;
		this.PlayerControllers = new Empire.EmpirePlayerControllers();
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classEmpire;
		if (descriptors != null && descriptors.TryGetValue(Empire.ClassEmpireDescriptorName, out classEmpire))
		{
			base.AddDescriptor(classEmpire, false);
		}

		// The faction's traits (its affinity mapping's among them, e.g. EmpireTypeMajor) describe the empire.
		foreach (FactionTrait trait in (faction == null) ? new FactionTrait[0] : Faction.EnumerableTraits(faction))
		{
			foreach (SimulationDescriptor descriptor in trait.GetDescriptors())
			{
				base.AddDescriptor(descriptor, false);
			}
		}
	}

	protected Empire()
	{
		this.PlayerControllers = new Empire.EmpirePlayerControllers();
	}

	public Faction Faction { get; protected set; }

	public override string LocalizedName
	{
		get
		{
			return this.Faction != null ? this.Faction.LocalizedName : base.LocalizedName;
		}
	}

	/// <summary>
	/// True when the lobby gave the empire's slot to the AI.
	/// </summary>
	public bool IsControlledByAI { get; set; }

	public Empire.EmpirePlayerControllers PlayerControllers { get; private set; }

	/// <summary>
	/// Lets each agency that updates itself in the game state of type T do so.
	/// </summary>
	public void Update<T>(GameInterface gameInterface, T state) where T : GameState
	{
		for (int index = 0; index < base.Agencies.Count; index++)
		{
			IGameStateUpdatable<T> updatable = base.Agencies[index] as IGameStateUpdatable<T>;
			if (updatable != null)
			{
				updatable.Update(gameInterface);
			}
		}
	}

	/// <summary>
	/// Reads a save of this empire (made of the same faction): the simulation object, then each agency from the
	/// element named after its type.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		string faction = reader.GetAttribute("Faction");
		if (this.Faction != null && this.Faction.Name != faction)
		{
			throw new System.IO.InvalidDataException(string.Format("The saved empire {0} is of the faction {1}, not {2}.", base.Name, faction, this.Faction.Name));
		}

		base.ReadXml(reader);
		reader.ReadStartElement("Agencies");
		for (int index = 0; index < base.Agencies.Count; index++)
		{
			reader.ReadStartElement(base.Agencies[index].GetType().Name);
			base.Agencies[index].ReadXml(reader);
			reader.ReadEndElement(base.Agencies[index].GetType().Name);
		}

		reader.ReadEndElement("Agencies");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<string>("Faction", (this.Faction != null) ? this.Faction.Name : null);
		base.WriteXml(writer);
		writer.WriteStartElement("Agencies");
		for (int index = 0; index < base.Agencies.Count; index++)
		{
			writer.WriteStartElement(base.Agencies[index].GetType().Name);
			base.Agencies[index].WriteXml(writer);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// The empire's effects, as its screen lists them: the descriptors its simulation object holds, of the empire class.
	/// </summary>
	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get { return Empire.ClassEmpireDescriptorName; }
	}

	System.Collections.Generic.IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return base.SimulationObject.DescriptorHolders.ConvertAll(holder => holder.Descriptor);
	}

	/// <summary>
	/// The controllers through which the empire's orders are posted: by the server's own logic, by the client of
	/// the player who owns the empire, and by the AI.
	/// </summary>
	public class EmpirePlayerControllers
	{
		public PlayerController Server { get; set; }

		public PlayerController Client { get; set; }

		public PlayerController AI { get; set; }
	}
}
