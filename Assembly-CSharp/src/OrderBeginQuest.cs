/*
 * Announces that an empire starts a quest, carrying the empire index, quest GUID, the name of its
 * definition and its rewards. The binary layout is those four in that order, with rewards written
 * as a count followed by each reward's own data, and Unpack reads it back in the same sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Networking;

public class OrderBeginQuest : Order
{
	public static StaticString AuthenticationPath;

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public int EmpireIndex
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderBeginQuest.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public StaticString QuestDefinition
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public GameEntityGUID QuestGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public QuestReward[] QuestRewards
	{
		get;
		set;
	}

	static OrderBeginQuest()
	{
		OrderBeginQuest.AuthenticationPath = "GameServer/OrderBeginQuest";
	}

	public OrderBeginQuest(int empireIndex, Quest quest)
	{
		this.EmpireIndex = empireIndex;
		this.QuestGUID = quest.GUID;
		// Only the definition's name is sent, not the definition itself.
		this.QuestDefinition = quest.QuestDefinition.Name;
		this.QuestRewards = quest.QuestRewards;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.QuestGUID);
		writer.Write(this.QuestDefinition);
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
			// Null rewards are written as a count of zero, so the receiver gets an empty array,
			// never null.
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.QuestGUID = reader.ReadUInt64();
		this.QuestDefinition = reader.ReadString();
		int rewardCount = reader.ReadInt32();
		this.QuestRewards = new QuestReward[rewardCount];
		for (int i = 0; i < rewardCount; i++)
		{
			// Each reward is built with the default constructor and then fills itself from the
			// stream.
			this.QuestRewards[i] = new QuestReward();
			this.QuestRewards[i].Deserialize(reader);
		}
	}
}
