using System;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class VictoryConditionRaisedEventArgs : EventArgs
{
	public Empire Empire { get; private set; }

	public VictoryCondition VictoryCondition { get; private set; }

	/// <summary>
	/// Both arguments are required; a null for either throws before any property is set.
	/// </summary>
	public VictoryConditionRaisedEventArgs(VictoryCondition victoryCondition, Empire empire)
	{
		bool flag = victoryCondition == null;
		if (flag)
		{
			throw new ArgumentNullException("victoryCondition");
		}
		bool flag2 = (object)empire == null;
		if (flag2)
		{
			throw new ArgumentNullException("empire");
		}
		this.Empire = empire;
		this.VictoryCondition = victoryCondition;
	}
}
