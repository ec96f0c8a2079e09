/*
 * Contender report instruction: the targeting strategy that a contender's army now follows. Written into a round report by the battle simulation,
 * applied by the client's Contender.
 */
using System;
using System.IO;

/// <summary>
/// Reports the targeting strategy that a contender's army now follows.
/// </summary>
public class BattleTargetingStrategyChangeInstruction : IContenderReportInstruction
{
	public BattleTargetingStrategyChangeInstruction(GameEntityGUID contenderGUID, Cyrotor.StaticString value)
	{
		this.ContenderGUID = contenderGUID;
		this.StrategyName = value;
	}

	public GameEntityGUID ContenderGUID { get; private set; }

	public Cyrotor.StaticString StrategyName { get; private set; }

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((this.StrategyName == null) ? string.Empty : this.StrategyName.ToString());
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.StrategyName = reader.ReadString();
	}
}
