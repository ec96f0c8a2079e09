/*
 * Roaming commander for a minor empire that switches its mission between roaming, attacking an
 * army, sieging a city and attacking a city. Running roaming missions store the nearest target in
 * CurrentTargetGUID. On each RefreshMission, PopulateMission reads that target, picks a category
 * that CurrentStep allows, cancels the current missions and creates the new one.
 * turnsSinceSiegeStarted counts the refreshes spent sieging until CitySiegeDuration ends the
 * siege.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;


public class AICommander_Roaming : AICommander, IXmlSerializable
{
	public AICommander_Roaming() : base(AICommanderMissionDefinition.AICommanderCategory.Roaming)
	{
		this.CurrentTargetGUID = GameEntityGUID.Zero;
		this.turnsSinceSiegeStarted = -1;
	}

	public GameEntityGUID CurrentTargetGUID { get; set; }

	public AIMinorEmpireDeploymentStep CurrentStep { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		this.CurrentTargetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("CurrentTargetGUID");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CurrentTargetGUID", (ulong)this.CurrentTargetGUID);
		base.WriteXml(writer);
	}

	public override bool IsMissionFinished(bool forceStep)
	{
		// An empty mission list never counts as finished, and forceStep plays no part.
		return this.Missions.Count != 0 && this.Missions[0].AIDataArmyGUID == GameEntityGUID.Zero;
	}

	public override void RefreshObjective()
	{
		base.RefreshObjective();
		// Arms the siege counter at 0 only when it is idle at -1, so a siege already being counted
		// is not restarted.
		if ((this.Missions.Count == 0 || this.Missions[0].MissionDefinition.Category.Contains("MinorSiegeCity")) && this.turnsSinceSiegeStarted == -1)
		{
			this.turnsSinceSiegeStarted = 0;
		}
	}

	public override void RefreshMission()
	{
		base.RefreshMission();
		this.PopulateMission();
		this.EvaluateMission();
		this.PromoteMission();
	}

	public override void PopulateMission()
	{
		MinorEmpire minorEmpire  =  this.Empire as MinorEmpire;
		IGameService gameService  =  Services.GetService<IGameService>();
		IGameEntity gameEntity;
		if (gameService.Game.Services.GetService<IGameEntityRepositoryService>().TryGetValue(this.CurrentTargetGUID, out gameEntity))
		{
			StaticString category  =  StaticString.Empty;
			// A new category is chosen from the target only while the commander is roaming or
			// idle; a City needs CurrentStep.CitySiegeAllowed, while an Army always gives
			// MinorAttackArmy.
			if (this.Missions.Count == 0 || this.Missions[0].MissionDefinition.Category.Contains("MinorRoaming"))
			{
				if (gameEntity is City)
				{
					if (this.CurrentStep.CitySiegeAllowed)
					{
						category = "MinorSiegeCity";
					}
				}
				else if (gameEntity is Army)
				{
					category = "MinorAttackArmy";
				}
			}
			if (gameEntity is City && this.Missions.Count != 0 && this.Missions[0].MissionDefinition.Category.Contains("MinorSiegeCity") && this.turnsSinceSiegeStarted != -1)
			{
				// Example: with CitySiegeDuration 3 and the counter armed at 0, the third refresh
				// brings it to 3, ends the siege and switches to MinorAttackCity, or to
				// MinorRoaming when city attacks are not allowed.
				this.turnsSinceSiegeStarted++;
				if (this.turnsSinceSiegeStarted >= this.CurrentStep.CitySiegeDuration)
				{
					this.turnsSinceSiegeStarted = -1;
					if (this.CurrentStep.CityAttackAllowed)
					{
						category  =  "MinorAttackCity";
					}
					else
					{
						category  =  "MinorRoaming";
					}
				}
			}
			if (!StaticString.IsNullOrEmpty(category))
			{
				while (this.Missions.Count > 0)
				{
					this.CancelMission(this.Missions[0]);
				}
				if (category == "MinorRoaming")
				{
					this.PopulationFirstMissionFromCategory(category, new object[]{gameEntity, this.CurrentStep.ArmyStayInRegion});
				}
				else
				{
					this.PopulationFirstMissionFromCategory(category, new object[]{gameEntity});
				}
			}
		}
		else
		{
			// A target that no longer resolves is forgotten, which lets the roaming mission pick a
			// new one.
			this.CurrentTargetGUID = GameEntityGUID.Zero;
		}
		if (this.Missions.Count > 0)
		{
			return;
		}
		// With no mission left, the commander falls back to roaming its own empire's region.
		this.PopulationFirstMissionFromCategory("MinorRoaming", new object[]{minorEmpire.Region, this.CurrentStep.ArmyStayInRegion});
	}

	private int turnsSinceSiegeStarted;
}
