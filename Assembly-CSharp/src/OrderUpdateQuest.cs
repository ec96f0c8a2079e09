/*
 * Carries a batch of quest instructions for one quest between client and server. The constructor
 * snapshots the instructions into an array; Pack writes the quest GUID, a count, then each
 * instruction's full type name followed by its own serialized data, and Unpack reads the same
 * layout back, rebuilding each instruction from its type name.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using System.Collections.Generic;
using System.Runtime.Serialization;

public class OrderUpdateQuest : Order
{
	public static StaticString AuthenticationPath;

	public override StaticString Path
	{
		get
		{
			return OrderUpdateQuest.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public GameEntityGUID QuestGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Client | Order.Control.Server)]
	public QuestInstruction[] QuestInstructions
	{
		get;
		set;
	}

	static OrderUpdateQuest()
	{
		OrderUpdateQuest.AuthenticationPath = "GameServer/OrderUpdateQuest";
	}

	public OrderUpdateQuest(Quest quest, IEnumerable<QuestInstruction> questInstructions)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}
		if (questInstructions == null)
		{
			throw new ArgumentNullException("questInstructions");
		}
		this.QuestGUID = quest.GUID;
		// ToArray takes a snapshot, so later changes to the source sequence do not alter the
		// order.
		this.QuestInstructions = questInstructions.ToArray<QuestInstruction>();
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.QuestGUID);
		if (this.QuestInstructions != null)
		{
			writer.Write(this.QuestInstructions.Length);
			for (int i = 0; i < this.QuestInstructions.Length; i++)
			{
				// The full type name lets Unpack find the concrete instruction class to rebuild.
				writer.Write(this.QuestInstructions[i].GetType().FullName);
				this.QuestInstructions[i].Serialize(writer);
			}
		}
		else
		{
			// A null array is sent as a count of zero and arrives as an empty array.
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.QuestGUID = reader.ReadUInt64();
		int instructionCount = reader.ReadInt32();
		List<QuestInstruction> instructions = new List<QuestInstruction>();
		for (int i = 0; i < instructionCount; i++)
		{
			string typeName = reader.ReadString();
			try
			{
				Type type = Type.GetType(typeName);
				if (type != null)
				{
					// The instance is created without running a constructor, so Deserialize alone
					// must fill its state.
					QuestInstruction questInstruction = FormatterServices.GetUninitializedObject(type) as QuestInstruction;
					if (questInstruction != null)
					{
						questInstruction.Deserialize(reader);
						instructions.Add(questInstruction);
					}
				}
				if (instructions.Count <= i)
				{
					throw new InvalidDataException("Unknown quest instruction type.");
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		this.QuestInstructions = instructions.ToArray();
	}
}
