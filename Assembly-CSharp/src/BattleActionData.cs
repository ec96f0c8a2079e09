/*
 * Abstract base for battle action data, and its protected constructor means it can be created only
 * through subclasses.
 */
using System.Xml.Serialization;

public abstract class BattleActionData
{
	protected BattleActionData()
	{

	}
}
