/*
 * Order to replace the equipment of an existing unit design identified by model number; it carries
 * the model, its revision and the new equipment set. Pack writes the model, the revision and the
 * set's own serialization after the base fields. Unpack builds a fresh set and reads the values in
 * the same order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEditUnitDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderEditUnitDesign";

	public OrderEditUnitDesign(int empireIndex, UnitDesign unitDesign) : base(empireIndex)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}
		this.UnitDesignModel = unitDesign.Model;
		this.UnitDesignModelRevision = unitDesign.ModelRevision;
		// A missing set becomes an empty one so that Pack always has an instance to serialize; an
		// existing set is kept by reference, unlike the clone taken in OrderCreateUnitDesign.
		this.UnitEquipmentSet = (unitDesign.UnitEquipmentSet ?? new UnitEquipmentSet());
	}

	[Order.Flow(Order.Control.Local)]
	public uint UnitDesignModel { get; private set; }

	[Order.Flow(Order.Control.Data)]
	public uint UnitDesignModelRevision { get; set; }

	[Order.Flow(Order.Control.Local)]
	public UnitEquipmentSet UnitEquipmentSet { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderEditUnitDesign.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitDesignModel);
		writer.Write(this.UnitDesignModelRevision);
		this.UnitEquipmentSet.Serialize(writer);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, unit design: {1}.{2} equipmentSet:{3}.", new object[]
		{
			this.EmpireIndex,
			this.UnitDesignModel,
			this.UnitDesignModelRevision,
			this.UnitEquipmentSet
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitDesignModel = reader.ReadUInt32();
		this.UnitDesignModelRevision = reader.ReadUInt32();
		this.UnitEquipmentSet = new UnitEquipmentSet();
		this.UnitEquipmentSet.Deserialize(reader);
	}
}
