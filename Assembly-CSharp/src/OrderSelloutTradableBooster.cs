/*
 * An order to sell boosters of one definition, given as the booster entities to sell. The
 * constructor rejects an empty name or a null array, keeps its own copy of the GUIDs, and sets the
 * quantity to their count. On top of the sellout base fields, it packs the definition name, then a
 * count followed by each GUID as a 64-bit value.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderSelloutTradableBooster : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableBooster");

	public OrderSelloutTradableBooster(int empireIndex, StaticString boosterDefinitionName, GameEntityGUID[] gameEntityGUIDs) : base(empireIndex)
	{
		if (StaticString.IsNullOrEmpty(boosterDefinitionName))
		{
			throw new ArgumentException("Booster definition name is either null or empty.", "boosterDefinitionName");
		}
		if (gameEntityGUIDs == null)
		{
			throw new ArgumentNullException("gameEntityGUIDs");
		}
		// Cloning means later changes to the caller's array don't reach the order; three GUIDs
		// give a quantity of 3.
		this.GameEntityGUIDs = (GameEntityGUID[])gameEntityGUIDs.Clone();
		this.Quantity = gameEntityGUIDs.Length;
		// Kept as a plain string so BinaryWriter.Write(string) can write it and ReadString can
		// read it back.
		this.BoosterDefinitionName = boosterDefinitionName;
	}

	[Flow(Order.Control.Core)]
	public string BoosterDefinitionName { get; private set; }

	[Flow(Order.Control.Core)]
	public GameEntityGUID[] GameEntityGUIDs { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderSelloutTradableBooster.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.BoosterDefinitionName.ToString());
		writer.Write(this.GameEntityGUIDs.Length);
		for (int index = 0; index < this.GameEntityGUIDs.Length; index++)
		{
			writer.Write((ulong)this.GameEntityGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.BoosterDefinitionName = reader.ReadString();
		this.GameEntityGUIDs = new GameEntityGUID[reader.ReadInt32()];
		for (int index = 0; index < this.GameEntityGUIDs.Length; index++)
		{
			this.GameEntityGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
