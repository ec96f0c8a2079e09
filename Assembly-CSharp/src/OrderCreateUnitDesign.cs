/*
 * Captures a unit design as an order to create it. The constructor copies the body reference, a
 * clone of the equipment set and the user name from a UnitDesign, while UnitDesignModel is left to
 * be assigned afterwards. Pack writes the model number, the body reference as a string, the
 * equipment set's own serialization and then the name. Unpack reads them back in that exact order,
 * so the two methods must change together.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateUnitDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateUnitDesign";

	public OrderCreateUnitDesign(int empireIndex, UnitDesign unitDesign) : base(empireIndex)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}
		// A null body reference becomes StaticString.Empty, so the ToString call in Pack always
		// has an object to convert.
		this.UnitBodyDefinitionReference = unitDesign.UnitBodyDefinitionReference ?? StaticString.Empty;
		// The set is cloned so that later edits to the source design's equipment do not alter the
		// queued order.
		this.UnitEquipmentSet = (unitDesign.UnitEquipmentSet.Clone() as UnitEquipmentSet);
		this.UserDefinedName = unitDesign.UserDefinedName;
	}

	[Order.Flow(Order.Control.Data)]
	public uint UnitDesignModel { get; set; }

	[Order.Flow(Order.Control.Local)]
	public StaticString UnitBodyDefinitionReference
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Local)]
	public UnitEquipmentSet UnitEquipmentSet
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Local)]
	public string UserDefinedName
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateUnitDesign.AuthenticationPath;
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
		writer.Write(this.UnitBodyDefinitionReference.ToString());
		this.UnitEquipmentSet.Serialize(writer);
		writer.Write(this.UserDefinedName);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, unit design: {1}.0 body: {2} equipmentSet: {3} user name:{4}", new object[]
		{
			this.EmpireIndex,
			this.UnitDesignModel,
			this.UnitBodyDefinitionReference,
			this.UnitEquipmentSet,
			this.UserDefinedName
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
		this.UnitBodyDefinitionReference = reader.ReadString();
		this.UnitEquipmentSet = new UnitEquipmentSet();
		this.UnitEquipmentSet.Deserialize(reader);
		this.UserDefinedName = reader.ReadString();
	}
}
