/*
 * Builds a major empire that owns its own game scores and, when its agencies are created, adds
 * eleven departments after whatever agencies the base empire sets up. Both constructors create the
 * scores, so GameScores is never left unset by construction.
 */
using Cyrotor;

/// <summary>
/// The empire of a player (human or AI) of the lobby, with the whole government of departments.
/// </summary>
public class MajorEmpire : Empire
{
	public MajorEmpire(StaticString name, Faction faction, int color) : base(name, faction, color)
	{
		this.GameScores = new GameScores();
	}

	protected MajorEmpire()
	{
		this.GameScores = new GameScores();
	}

	public GameScores GameScores { get; private set; }

	protected override void CreateAgencies()
	{
		// The base agencies are added first, then the departments in the order listed below.
		base.CreateAgencies();
		this.AddAgency(new DepartmentOfTheTreasury(this));
		this.AddAgency(new DepartmentOfScience(this));
		this.AddAgency(new DepartmentOfDefense(this));
		this.AddAgency(new DepartmentOfTransportation(this));
		this.AddAgency(new DepartmentOfHealth(this));
		this.AddAgency(new DepartmentOfEducation(this));
		this.AddAgency(new DepartmentOfIndustry(this));
		this.AddAgency(new DepartmentOfPlanificationAndDevelopment(this));
		this.AddAgency(new DepartmentOfTheInterior(this));
		this.AddAgency(new DepartmentOfInternalAffairs(this));
		this.AddAgency(new DepartmentOfForeignAffairs(this));
	}
}
