/*
 * Runs an AI commander that pacifies one target region. PopulateMission adds one mission, and only
 * when there are none. While the region's minor empire still has unpacified villages, that mission
 * is a category mission aimed at the region. Otherwise it is an offense mission against that
 * empire's first army. RefreshMission later cancels village missions once every village is
 * pacified, and offense missions once the empire has no armies. The target and a priority are
 * saved as XML attributes, and the priority scales down the recruiter level.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;

public class AICommander_PacifyRegion : AICommander, IXmlSerializable
{
	public override void ReadXml(XmlReader reader)
	{
        // A value of zero is replaced by 1 because GetRecruiterLevel divides by this value.
        this.PacificationPriority = reader.GetAttribute<int>("PacificationPriority");
        if (this.PacificationPriority == 0)
        {
            this.PacificationPriority = 1;
        }
        // -1 means no target, which is what WriteXml writes when RegionTarget is null. Any other
        // value indexes the current game's world regions, so the game must already be loaded.
        int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
        this.RegionTarget = null;
        if (regionIndex != -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            World world = game.World;
            this.RegionTarget = world.Regions[regionIndex];
        }
        // The commander's own attributes are read before the base call, just as WriteXml writes
        // them before calling base.WriteXml.
        base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
        writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
        writer.WriteAttributeString<int>("PacificationPriority", this.PacificationPriority);
        base.WriteXml(writer);
	}

    public Region RegionTarget { get; set; }

    public int PacificationPriority { get; set; }

	public AICommander_PacifyRegion() : base(AICommanderMissionDefinition.AICommanderCategory.Pacification)
	{
	}

	public override bool IsMissionFinished(bool forceStep)
	{
        // The mission counts as finished when a target region is set and the base says so, or another empire colonized it.
        return this.RegionTarget != null && (base.IsMissionFinished(forceStep) || (this.RegionTarget.City != null && this.RegionTarget.City.Empire != this.Empire));
	}

	public override void PopulateMission()
	{
        if (this.Missions.Count > 0)
        {
            return;
        }
        // Expects RegionTarget to be set; a region with no minor empire gets no mission.
        if (this.RegionTarget.MinorEmpire != null)
        {
            BarbarianCouncil barbarianCouncil = this.RegionTarget.MinorEmpire.GetAgency<BarbarianCouncil>();
            if (!barbarianCouncil.HasAllVillagesBeenPacified)
            {
                base.PopulationFirstMissionFromCategory(this.Category.ToString(), new object[] { this.RegionTarget });
            }
            else
            {
                DepartmentOfDefense departmentOfDefense = this.RegionTarget.MinorEmpire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null && departmentOfDefense.Armies.Count > 0)
                {
                    Tags tags = new Tags();
                    tags.AddTag("Offense");
                    tags.AddTag("Army");
                    base.PopulationFirstMissionFromCategory(tags, new object[] { departmentOfDefense.Armies[0] });
                }
            }
        }
	}

	public override void RefreshMission()
	{
        base.RefreshMission();
        if (this.RegionTarget == null)
        {
            return;
        }
        if (this.RegionTarget.MinorEmpire != null)
        {
            BarbarianCouncil barbarianCouncil = this.RegionTarget.MinorEmpire.GetAgency<BarbarianCouncil>();
            if (barbarianCouncil.HasAllVillagesBeenPacified)
            {
                // Walks backwards so that the indices of entries not yet visited stay valid if
                // cancelling removes an entry from Missions.
                for (int i = this.Missions.Count - 1; i >= 0; i--)
                {
                    if (this.Missions[i].MissionDefinition.Category.Contains("Village"))
                    {
                        base.CancelMission(this.Missions[i]);
                    }
                }
            }
            DepartmentOfDefense departmentOfDefense = this.RegionTarget.MinorEmpire.GetAgency<DepartmentOfDefense>();
            if (departmentOfDefense != null && departmentOfDefense.Armies.Count == 0)
            {
                for (int j = this.Missions.Count - 1; j >= 0; j--)
                {
                    if (this.Missions[j].MissionDefinition.Category.Contains("Offense"))
                    {
                        base.CancelMission(this.Missions[j]);
                    }
                }
            }
        }
	}

    public override int GetRecruiterLevel(AICommanderMission mission)
    {
        int recruiterLevel = base.GetRecruiterLevel(mission);
        // Uses integer division: a base level of 6 with priority 2 gives 3, and with priority 4
        // gives 1.
        return recruiterLevel / this.PacificationPriority;
    }

    public override void PostMessage()
    {
        base.PostMessage();
        CommanderMessage commanderMessage = new CommanderMessage();
        commanderMessage.RegionIndex = this.RegionTarget.Index;
        commanderMessage.CommanderCategory = AICommanderMissionDefinition.AICommanderCategory.Pacification;
        // The id the blackboard returns is kept in messageID.
        this.messageID = this.AIPlayer.Blackboard.AddMessage(commanderMessage);
    }
}
