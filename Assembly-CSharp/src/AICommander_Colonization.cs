/*
 * Commander of the colonization layer: settles one region at one of the positions the layer chose
 * (in order of preference), with an escort when Escort is set and without waiting when Immediate
 * is set. Its single mission is the first Colonization definition, which gets the region, the
 * positions and both flags. The region is saved by index and the positions as elements.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Colonization : AICommander, IXmlSerializable
{
	public AICommander_Colonization()
		: base(AICommanderMissionDefinition.AICommanderCategory.Colonization)
	{
		this.RegionTarget = null;
		this.ListOfPosition = new WorldPosition[0];
	}

	public Region RegionTarget { get; set; }

	public WorldPosition[] ListOfPosition { get; set; }

	public bool Escort { get; set; }

	public bool Immediate { get; set; }

	public override void PopulateMission()
	{
		if (base.Missions.Count > 0 || this.RegionTarget == null)
		{
			return;
		}
		Tags tags = new Tags();
		tags.AddTag(base.Category.ToString());
		base.PopulationFirstMissionFromCategory(tags, new object[]
		{
			this.RegionTarget,
			this.ListOfPosition,
			this.Escort,
			this.Immediate
		});
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
		this.ListOfPosition = null;
	}

	public override void ReadXml(XmlReader reader)
	{
		int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.Escort = reader.GetAttribute<bool>("Escort");
		this.Immediate = reader.GetAttribute<bool>("Immediate");
		this.RegionTarget = null;
		if (regionIndex != -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Game game = service.Game as Game;
			this.RegionTarget = game.World.Regions[regionIndex];
		}
		base.ReadXml(reader);
		List<WorldPosition> positions = new List<WorldPosition>();
		if (reader.IsStartElement("Positions") && !reader.IsEmptyElement())
		{
			reader.ReadStartElement("Positions");
			while (reader.IsStartElement("Position"))
			{
				positions.Add(reader.ReadElementSerializable<WorldPosition>("Position"));
			}
			reader.ReadEndElement("Positions");
		}
		else if (reader.IsStartElement("Positions"))
		{
			reader.Skip();
		}
		this.ListOfPosition = positions.ToArray();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
		writer.WriteAttributeString<bool>("Escort", this.Escort);
		writer.WriteAttributeString<bool>("Immediate", this.Immediate);
		base.WriteXml(writer);
		writer.WriteStartElement("Positions");
		for (int index = 0; index < this.ListOfPosition.Length; index++)
		{
			IXmlSerializable position = this.ListOfPosition[index];
			writer.WriteElementSerializable<IXmlSerializable>("Position", ref position);
		}
		writer.WriteEndElement();
	}
}
