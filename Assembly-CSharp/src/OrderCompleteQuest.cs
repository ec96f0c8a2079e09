/*
 * Reports the final state of a quest, identified by its GUID and taken from the quest when the
 * order is built; Pack writes the GUID then the state as an Int32, and Unpack reads them in that
 * order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCompleteQuest : Order
{
	public static StaticString AuthenticationPath;

	public override StaticString Path
	{
		get
		{
			return OrderCompleteQuest.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public GameEntityGUID QuestGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public QuestState QuestState
	{
		get;
		set;
	}

	static OrderCompleteQuest()
	{
		OrderCompleteQuest.AuthenticationPath = "GameServer/OrderCompleteQuest";
	}

	public OrderCompleteQuest(Quest quest)
	{
		this.QuestGUID = quest.GUID;
		this.QuestState = quest.QuestState;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.QuestGUID);
		// The state travels as its integer value, so the enum's numbering must match on both ends.
		writer.Write((int)this.QuestState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestGUID = reader.ReadUInt64();
		this.QuestState = (QuestState)reader.ReadInt32();
	}
}
