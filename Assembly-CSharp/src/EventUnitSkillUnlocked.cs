/*
 * Game event that describes a unit by its GUID, together with its old and new skill levels and the
 * skill name. Unlike most sibling events, its properties have public setters, so any holder of the
 * event can change them after construction.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventUnitSkillUnlocked : GameEvent
{
    public EventUnitSkillUnlocked(Cyrotor.Unity.Game.Empire empire, GameEntityGUID unitGuid, int oldUnitSkillLevel, int newUnitSkillLevel, StaticString unitSkillName) : base(empire, EventUnitSkillUnlocked.Name)
	{
		this.UnitGuid = unitGuid;
		this.OldUnitSkillLevel = oldUnitSkillLevel;
		this.NewUnitSkillLevel = newUnitSkillLevel;
		this.UnitSkillName = unitSkillName;
	}

	public static StaticString Name = new StaticString("EventUnitSkillUnlocked");

	public GameEntityGUID UnitGuid { get; set; }

	public int OldUnitSkillLevel { get; set; }

	public int NewUnitSkillLevel { get; set; }

	public StaticString UnitSkillName { get; set; }
}
