/*
 * An order to sell a group of units named by their entity GUIDs, where the quantity is the number
 * of GUIDs. After the base fields, it packs a count followed by each GUID as a 64-bit value, and
 * Unpack reads the same layout back.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderSelloutTradableUnits : OrderSelloutTradable
{
	public OrderSelloutTradableUnits(int empireIndex, GameEntityGUID[] gameEntityGUIDs) : base(empireIndex)
	{
		// The caller's array is stored as is, not copied, and a null array gives a quantity of 0.
		this.GameEntityGUIDs = gameEntityGUIDs;
		this.Quantity = 0f;
		if (this.GameEntityGUIDs != null)
		{
			this.Quantity = this.GameEntityGUIDs.Length;
		}
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableUnits");

	[Flow(Order.Control.Core)]
	public GameEntityGUID[] GameEntityGUIDs { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSelloutTradableUnits.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		GameEntityGUID[] gameEntityGUIDs = this.GameEntityGUIDs ?? new GameEntityGUID[0];
		writer.Write(gameEntityGUIDs.Length);
		for (int index = 0; index < gameEntityGUIDs.Length; index++)
		{
			writer.Write((ulong)gameEntityGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int length = reader.ReadInt32();
		// Each GUID takes eight bytes, so on a seekable stream the count may not exceed the
		// remaining bytes divided by 8; with 20 bytes left, at most 2 GUIDs are allowed. A
		// negative count is rejected as well.
		if (length < 0 || (reader.BaseStream.CanSeek && length > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong)))
		{
			throw new InvalidDataException("Invalid game entity count.");
		}
		this.GameEntityGUIDs = new GameEntityGUID[length];
		for (int index = 0; index < this.GameEntityGUIDs.Length; index++)
		{
			this.GameEntityGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
