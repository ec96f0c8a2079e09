/*
 * Carries a request to run a named interaction between an instigating entity and a target or map
 * position, sent under the GameServer/OrderQueryInteraction path. The target and position start
 * unset, as 0 and WorldPosition.Invalid, and are filled in by the caller. Rewarding and
 * QuestRewards are marked deductible rather than persistent. Pack and Unpack must agree field by
 * field on order and width.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderInteractWith : Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderQueryInteraction");

	/// <summary>
	/// The empire index is kept in this class's own EmpireIndex property, which Pack writes after
	/// the base fields.
	/// </summary>
	public OrderInteractWith(int empireIndex, GameEntityGUID instigatorGuid, string interactionName)
	{
		this.EmpireIndex = empireIndex;
		this.InstigatorGUID = instigatorGuid;
		this.TargetGUID = 0UL;
		this.WorldPosition = global::WorldPosition.Invalid;
		this.Tags = new global::Cyrotor.Tags();
		this.InteractionName = interactionName;
		this.ArmyActionName = StaticString.Empty;
	}

	public override StaticString Path
	{
		get
		{
			return OrderInteractWith.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Persistent)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Persistent)]
	public GameEntityGUID InstigatorGUID { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public GameEntityGUID TargetGUID { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public WorldPosition WorldPosition { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public global::Cyrotor.Tags Tags { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public StaticString ArmyActionName { get; set; }

	[Order.Flow(Order.Control.Deductible)]
	public bool Rewarding { get; set; }

	[Order.Flow(Order.Control.Deductible)]
	public QuestReward[] QuestRewards { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public string InteractionName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.InstigatorGUID);
		writer.Write(this.TargetGUID);
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		// Tags travel as their string form and are parsed back by Unpack.
		writer.Write(this.Tags.ToString());
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.Rewarding);
		// The reward count and the rewards are written only when Rewarding is set; a null array is
		// written as a count of zero, so Unpack builds an empty array.
		if (this.Rewarding)
		{
			if (this.QuestRewards != null)
			{
				writer.Write(this.QuestRewards.Length);
				for (int i = 0; i < this.QuestRewards.Length; i++)
				{
					this.QuestRewards[i].Serialize(writer);
				}
			}
			else
			{
				writer.Write(0);
			}
		}
		writer.Write(this.InteractionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.InstigatorGUID = reader.ReadUInt64();
		this.TargetGUID = reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
		this.Tags = new global::Cyrotor.Tags();
		this.Tags.ParseTags(reader.ReadString());
		this.ArmyActionName = (StaticString)reader.ReadString();
		this.Rewarding = reader.ReadBoolean();
		if (this.Rewarding)
		{
			int rewardCount = reader.ReadInt32();
			// The count is checked before the array is allocated: a negative count, or one larger
			// than the bytes left in a seekable stream, throws. Example: with 20 bytes left, a
			// count of 50 is rejected; a non-seekable stream skips the size check.
			if (rewardCount < 0 || (reader.BaseStream.CanSeek && rewardCount > reader.BaseStream.Length - reader.BaseStream.Position))
			{
				throw new InvalidDataException("Invalid quest reward count.");
			}
			this.QuestRewards = new QuestReward[rewardCount];
			for (int i = 0; i < rewardCount; i++)
			{
				this.QuestRewards[i] = new QuestReward();
				this.QuestRewards[i].Deserialize(reader);
			}
		}
		this.InteractionName = reader.ReadString();
	}
}
