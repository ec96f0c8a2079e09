using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One tile of a city: its center, an exploitation around it or an extension; a child of the city's simulation object,
/// with a level that grows with the neighbouring extensions and a separation (fence, battlement) toward each of its six
/// neighbours.
/// </summary>
public class District : SimulationObjectWrapper, IXmlSerializable, IGameEntity, ILineOfSightEntity, IGameEntityWithLineOfSight, IWorldPositionable
{
	private readonly GameEntityGUID guid;

	public District(GameEntityGUID guid)
		: base("District#" + guid)
	{
		this.guid = guid;
		this.DistrictSeparations = new DistrictSeparationType[6];
		this.LineOfSightActive = true;
		this.LineOfSightDirty = true;
	}

	/// <summary>
	/// Raised when SetLevel changes the level without being told to be silent.
	/// </summary>
	public event EventHandler LevelChange;

	public City City { get; set; }

	public DistrictSeparationType[] DistrictSeparations { get; private set; }

	public Empire Empire
	{
		get
		{
			return (this.City == null) ? null : this.City.Empire;
		}
	}

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public int Level { get; private set; }

	public DistrictType Type { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public LineOfSightData LineOfSightData { get; set; }

	public bool LineOfSightActive { get; set; }

	public bool LineOfSightDirty { get; set; }

	public int LineOfSightVisionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}

	public int LineOfSightVisionHeight
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}

	public void SetLevel(int level, bool silent)
	{
		if (this.Level == level)
		{
			return;
		}

		this.Level = level;
		if (!silent && this.LevelChange != null)
		{
			this.LevelChange(this, EventArgs.Empty);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.Type = (DistrictType)reader.GetAttribute<int>("Type");
		this.Level = reader.GetAttribute<int>("Level");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", this.guid);
		writer.WriteAttributeString<int>("Type", (int)this.Type);
		writer.WriteAttributeString<int>("Level", this.Level);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
	}
}
