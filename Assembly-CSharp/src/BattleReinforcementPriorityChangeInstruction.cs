/*
 * Contender report instruction: the unit body that a contender's reinforcements now bring first. Written into a round report by the battle simulation,
 * applied by the client's Contender.
 */
using System;
using System.IO;

/// <summary>
/// Reports the unit body that a contender's reinforcements now bring first.
/// </summary>
public class BattleReinforcementPriorityChangeInstruction : IContenderReportInstruction
{
	public BattleReinforcementPriorityChangeInstruction(GameEntityGUID contenderGUID, Cyrotor.StaticString value)
	{
		this.ContenderGUID = contenderGUID;
		this.PriorityUnitBodyDefinitionReference = value;
	}

	public GameEntityGUID ContenderGUID { get; private set; }

	public Cyrotor.StaticString PriorityUnitBodyDefinitionReference { get; private set; }

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((this.PriorityUnitBodyDefinitionReference == null) ? string.Empty : this.PriorityUnitBodyDefinitionReference.ToString());
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.PriorityUnitBodyDefinitionReference = reader.ReadString();
	}
}
