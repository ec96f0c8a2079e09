/*
 * Describes an empire's order for an army to found a city, and turns it into bytes and back. The
 * constructor fixes the army and the action name, and the rest is filled in later: the city,
 * district and settler GUIDs, the tile's terrain, anomaly, biome and river names, and the district
 * and free-improvement arrays. Pack and Unpack must handle the fields in exactly the same order,
 * because the stream carries no field tags. The AuthenticationPath constant is what Path returns.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class OrderColonize : Order
{
	/// <summary>
	/// An invalid army GUID throws here, so no order is ever built without a valid army.
	/// </summary>
	public OrderColonize(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName) : base(empireIndex)
	{
		if (!armyGuid.IsValid)
		{
			throw new ArgumentException("attackerGuid: game entity guid is not valid.");
		}
		this.ArmyGuid = armyGuid;
		this.ArmyActionName = armyActionName;
	}

	[Order.Flow(Order.Control.Full)]
	public StaticString AnomalyTypeName { get; set; }

	[Order.Flow(Order.Control.Immutable)]
	public StaticString ArmyActionName { get; set; }

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID ArmyGuid { get; set; }

	[Order.Flow(Order.Control.Full)]
	public StaticString BiomeTypeName { get; set; }

	[Order.Flow(Order.Control.Full)]
	public GameEntityGUID CityGUID { get; set; }

	[Order.Flow(Order.Control.Full)]
	public OrderCreateCity.DistrictDescriptor[] DistrictDescriptors { get; set; }

	[Order.Flow(Order.Control.Full)]
	public OrderCreateCity.FreeCityImprovement[] FreeCityImprovements { get; set; }

	[Order.Flow(Order.Control.Full)]
	public GameEntityGUID DistrictEntityGUID { get; set; }

	[Order.Flow(Order.Control.Full)]
	public GameEntityGUID SettlerGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderColonize.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Full)]
	public StaticString RiverTypeName { get; set; }

	[Order.Flow(Order.Control.Full)]
	public StaticString TerrainTypeName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGuid);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.CityGUID);
		writer.Write(this.DistrictEntityGUID);
		// A null name is written as an empty string, so the reader always finds all four strings
		// and stays aligned with the stream.
		writer.Write((this.TerrainTypeName == null) ? string.Empty : this.TerrainTypeName.ToString());
		writer.Write((this.AnomalyTypeName == null) ? string.Empty : this.AnomalyTypeName.ToString());
		writer.Write((this.BiomeTypeName == null) ? string.Empty : this.BiomeTypeName.ToString());
		writer.Write((this.RiverTypeName == null) ? string.Empty : this.RiverTypeName.ToString());
		writer.Write(this.SettlerGUID);
		// A null array is written as a count of 0, so after Unpack it comes back as an empty
		// array, not as null.
		if (this.DistrictDescriptors == null)
		{
			writer.Write((short)0);
		}
		else
		{
			// Each array is written as a 16-bit count followed by that many fixed-layout records.
			writer.Write((short)this.DistrictDescriptors.Length);
			for (int i = 0; i < this.DistrictDescriptors.Length; i++)
			{
				writer.Write(this.DistrictDescriptors[i].GameEntityGUID);
				// The district type goes out as a 16-bit value, and Unpack casts it back to
				// DistrictType.
				writer.Write((short)this.DistrictDescriptors[i].DistrictType);
				writer.Write(this.DistrictDescriptors[i].WorldPosition.Row);
				writer.Write(this.DistrictDescriptors[i].WorldPosition.Column);
				writer.Write((this.DistrictDescriptors[i].TerrainTypeName == null) ? string.Empty : this.DistrictDescriptors[i].TerrainTypeName.ToString());
				writer.Write((this.DistrictDescriptors[i].AnomalyTypeName == null) ? string.Empty : this.DistrictDescriptors[i].AnomalyTypeName.ToString());
				writer.Write((this.DistrictDescriptors[i].BiomeTypeName == null) ? string.Empty : this.DistrictDescriptors[i].BiomeTypeName.ToString());
				writer.Write((this.DistrictDescriptors[i].RiverTypeName == null) ? string.Empty : this.DistrictDescriptors[i].RiverTypeName.ToString());
			}
		}
		if (this.FreeCityImprovements == null)
		{
			writer.Write((short)0);
		}
		else
		{
			writer.Write((short)this.FreeCityImprovements.Length);
			for (int j = 0; j < this.FreeCityImprovements.Length; j++)
			{
				writer.Write(this.FreeCityImprovements[j].GameEntityGUID);
				// Unlike the tile names, FreeCityImprovementName has no null check before
				// ToString.
				writer.Write(this.FreeCityImprovements[j].FreeCityImprovementName.ToString());
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		// The reads follow Pack exactly: army GUID, action name, city GUID, district GUID, four
		// tile names, settler GUID, then the two counted arrays.
		base.Unpack(reader);
		this.ArmyGuid = reader.ReadUInt64();
		this.ArmyActionName = reader.ReadString();
		this.CityGUID = reader.ReadUInt64();
		this.DistrictEntityGUID = reader.ReadUInt64();
		this.TerrainTypeName = reader.ReadString();
		this.AnomalyTypeName = reader.ReadString();
		this.BiomeTypeName = reader.ReadString();
		this.RiverTypeName = reader.ReadString();
		this.SettlerGUID = reader.ReadUInt64();
		int districtCount = reader.ReadInt16();
		// The array is always allocated, even when the count is 0, so callers can read Length
		// without checking for null.
		this.DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[districtCount];
		for (int i = 0; i < this.DistrictDescriptors.Length; i++)
		{
			this.DistrictDescriptors[i].GameEntityGUID = reader.ReadUInt64();
			this.DistrictDescriptors[i].DistrictType = (DistrictType)reader.ReadInt16();
			// Row and column are read as 16-bit values and rebuilt into a new WorldPosition for
			// each district.
			int row = reader.ReadInt16();
			int column = reader.ReadInt16();
			this.DistrictDescriptors[i].WorldPosition = new WorldPosition(row, column);
			this.DistrictDescriptors[i].TerrainTypeName = reader.ReadString();
			this.DistrictDescriptors[i].AnomalyTypeName = reader.ReadString();
			this.DistrictDescriptors[i].BiomeTypeName = reader.ReadString();
			this.DistrictDescriptors[i].RiverTypeName = reader.ReadString();
		}
		// The improvement count comes right after the last district record, so reading the wrong
		// number of districts would shift it.
		int improvementCount = reader.ReadInt16();
		this.FreeCityImprovements = new OrderCreateCity.FreeCityImprovement[improvementCount];
		for (int j = 0; j < this.FreeCityImprovements.Length; j++)
		{
			this.FreeCityImprovements[j].GameEntityGUID = reader.ReadUInt64();
			this.FreeCityImprovements[j].FreeCityImprovementName = reader.ReadString();
		}
	}

	public override string ToString()
	{
		// Adds the empire index and the settler and city GUIDs to the base text for logs.
		return base.ToString() + string.Format(", empire: {0}, settler guid: {1:X8}, city guid: {2:X8}", this.EmpireIndex, this.SettlerGUID, this.CityGUID);
	}

	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderColonize";
}
