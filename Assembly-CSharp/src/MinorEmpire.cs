using Cyrotor;

/// <summary>
/// The empire of a minor faction: the villages of one region, governed by the barbarian council beside the lesser
/// empire's departments.
/// </summary>
public class MinorEmpire : LesserEmpire
{
	public MinorEmpire(StaticString name, MinorFaction minorFaction, Region region) : base(name, minorFaction, 0)
	{
		this.MinorFaction = minorFaction;
		this.Region = region;
	}

	protected MinorEmpire()
	{
	}

	public MinorFaction MinorFaction { get; private set; }

	public Region Region { get; private set; }

	/// <summary>
	/// The bits of the empires that have met this one.
	/// </summary>
	public int AlreadyEncounteredEmpires { get; set; }

	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		this.AddAgency(new BarbarianCouncil(this));
	}
}
