/*
 * Order to delete a unit design, identified only by its model number; the wire data is the base
 * fields followed by that number as a 32-bit unsigned value.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveUnitDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderRemoveUnitDesign";

	public OrderRemoveUnitDesign(int empireIndex, UnitDesign unitDesign) : base(empireIndex)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}
		// Only the model number is kept; the design's revision and equipment are not sent with
		// this order.
		this.UnitDesignModel = unitDesign.Model;
	}

	[Order.Flow(Order.Control.Local)]
	public uint UnitDesignModel { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveUnitDesign.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UnitDesignModel);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, unit design model: {1}.", this.EmpireIndex, this.UnitDesignModel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitDesignModel = reader.ReadUInt32();
	}
}
