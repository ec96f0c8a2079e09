/*
 * Carries the empire and victory condition for a raised victory event. Both are required and fixed
 * at construction.
 */
using System;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class VictoryConditionRaisedEventArgs : EventArgs
{
	public Empire Empire { get; private set; }

	public VictoryCondition VictoryCondition { get; private set; }

	public VictoryConditionRaisedEventArgs(VictoryCondition victoryCondition, Empire empire)
	{
		bool noVictoryCondition = victoryCondition == null;
		if (noVictoryCondition)
		{
			throw new ArgumentNullException("victoryCondition");
		}
		// Casting to object makes this a reference null check that ignores any equality operator
		// Empire overloads.
		bool noEmpire = (object)empire == null;
		if (noEmpire)
		{
			throw new ArgumentNullException("empire");
		}
		this.Empire = empire;
		this.VictoryCondition = victoryCondition;
	}
}
