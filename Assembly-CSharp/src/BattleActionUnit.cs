/*
 * Unit battle action data read from XML. By default it is defensible, has unlimited range and
 * ignores terrain.
 */
using System;
using System.Xml.Serialization;

public class BattleActionUnit : BattleAction
{
	#region
	public enum TerrainConsiderationMethod
	{
		None = 0,
		PassableTransition,
		Range
	}
	#endregion

	#region Constructors

	public BattleActionUnit()
	{
		Defensible = true;
		Range = Int32.MaxValue;
		TerrainConsideration = TerrainConsiderationMethod.None;
	}

	#endregion

	#region Properties

	[XmlAttribute]
	public bool Defensible { get; set; }

	[XmlAttribute]
	public int Range { get; set; }

	[XmlAttribute]
	public TerrainConsiderationMethod TerrainConsideration { get; set; }

	[Flags]
	public enum ActionType
	{
		/// <summary>
		/// Each value is one bit so types combine, e.g. Attack | Hit is 129. Type is not set by the
		/// constructor, so it starts at 0 with no flag set.
		/// </summary>
		None		= 0,
		Attack		= 1 << 0,
		Move		= 1 << 1,
		Wait		= 1 << 2,
		TargetDeath	= 1 << 3,
		Defense		= 1 << 4,
		Death		= 1 << 5,
		Support		= 1 << 6,
		Hit			= 1 << 7,
	}



	[XmlAttribute]
	public ActionType Type { get; set; }

	#endregion
}
