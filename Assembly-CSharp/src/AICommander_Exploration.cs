/*
 * An exploration commander that holds the region to explore. The first time it is populated, it
 * creates one mission from its Exploration category and passes RegionTarget as the parameter. The
 * region is saved by index, with -1 meaning none.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Exploration : AICommander, IXmlSerializable
{
	public Region RegionTarget { get; set; }

	public AICommander_Exploration()
		: base(AICommanderMissionDefinition.AICommanderCategory.Exploration)
	{
		RegionTarget = null;
	}

	public override void ReadXml(XmlReader reader)
	{
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");
		RegionTarget = null;
		if (attribute != -1)
		{
			World world = (Services.GetService<IGameService>().Game as Game).World;
			RegionTarget = world.Regions[attribute];
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("RegionTargetIndex", (RegionTarget == null) ? (-1) : RegionTarget.Index);
		base.WriteXml(writer);
	}

	public override void Release()
	{
		base.Release();
		RegionTarget = null;
	}

	public override void PopulateMission()
	{
		// A new mission is created only when the list is empty, so repeated calls add no
		// duplicates.
		if (Missions.Count <= 0)
		{
			PopulationFirstMissionFromCategory((StaticString)Category.ToString(), RegionTarget);
		}
	}
}
