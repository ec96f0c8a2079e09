/*
 * Common base for orders that sell on the market. It holds the quantity, price, category tendency
 * and the tradables involved, and packs them after the base order fields. Each tradable is written
 * as its type's assembly-qualified name followed by its own data, so Unpack can recreate it from
 * the type.
 */
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public abstract class OrderSelloutTradable : Order
{
	public OrderSelloutTradable(int empireIndex) : base(empireIndex)
	{
	}

	[Flow(Order.Control.IndexChecksum)]
	public float Price { get; set; }

	[Flow(Order.Control.Core)]
	public float Quantity { get; protected set; }

	[Flow(Order.Control.IndexChecksum)]
	public ITradable[] Tradables { get; set; }

	[Flow(Order.Control.IndexChecksum)]
	public float UpdatedTradableCategoryTendency { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Quantity);
		writer.Write(this.Price);
		writer.Write(this.UpdatedTradableCategoryTendency);
		// A null array is written as a count of zero, so it comes back as an empty array rather
		// than null.
		if (this.Tradables != null)
		{
			writer.Write(this.Tradables.Length);
			for (int i = 0; i < this.Tradables.Length; i++)
			{
				ITradable tradable = this.Tradables[i];
				writer.Write(tradable.GetType().AssemblyQualifiedName);
				tradable.Serialize(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Quantity = reader.ReadSingle();
		this.Price = reader.ReadSingle();
		this.UpdatedTradableCategoryTendency = reader.ReadSingle();
		int tradableCount = reader.ReadInt32();
		// Rejects a negative count, and on a seekable stream a count larger than the bytes left,
		// since each entry takes at least one byte; this stops a corrupt count from allocating a
		// huge array.
		if (tradableCount < 0 || (reader.BaseStream.CanSeek && tradableCount > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid tradable count.");
		}
		this.Tradables = new ITradable[tradableCount];
		for (int i = 0; i < tradableCount; i++)
		{
			string name = reader.ReadString();

			try
			{
				// Only types deriving from Tradable are created, and nonpublic constructors are
				// allowed. An unknown or unrelated type name, or an exception while creating or
				// reading the tradable, is reported as invalid data.
				Type type = Type.GetType(name);
				if (type != null && typeof(Tradable).IsAssignableFrom(type))
				{
					Tradable tradable = Activator.CreateInstance(type, true) as Tradable;
					if (tradable != null)
					{
						tradable.Deserialize(reader);
						this.Tradables[i] = tradable;
					}
				}
				else
				{
					throw new InvalidDataException("Unknown tradable type.");
				}
			}
			catch (Exception ex)
			{
				throw new InvalidDataException("Invalid tradable entry.", ex);
			}
		}
	}
}
