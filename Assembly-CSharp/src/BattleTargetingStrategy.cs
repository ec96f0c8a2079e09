using System.Xml.Serialization;

/// <summary>
/// A row of the battle targeting strategies that a contender offers its units (offense, defense, hold position...):
/// whether it is the one a unit starts with, and whether choosing it for a unit drops the target the player had set.
/// </summary>
public class BattleTargetingStrategy : DatatableElement
{
	[XmlAttribute]
	public bool IsDefaultStrategy { get; set; }

	[XmlAttribute]
	public bool CancelTargetingIntentionOnSelection { get; set; }
}
