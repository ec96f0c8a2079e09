/*
 * A battle action with no data of its own; effects caused by it start frozen.
 */
using System.Xml.Serialization;

public class BattleActionGround : BattleAction
{
	#region Constructeurs

	public BattleActionGround()
	{
	}

	#endregion
}
