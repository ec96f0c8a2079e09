/*
 * Runs the defence of one region each turn. RefreshMission cancels every mission except the
 * tracked garrison mission and the tracked active mission, then PopulateMission, EvaluateMission
 * and PromoteMission run in that order. PopulateMission makes sure a garrison mission exists for
 * the region. It then picks the active mission: a SiegeBreaker while the region's city is
 * besieged, a Roaming mission while enemy power is estimated in the region, or none. A new active
 * mission is created only after at least three refreshes since the last one was created. The
 * region is stored in XML by index, and Load rebuilds both tracked missions from the loaded list
 * by category.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_Defense : AICommander, IXmlSerializable
{
	private IWorldAtlasAIHelper worldAtlasHelper;

	private IIntelligenceAIHelper intelligenceAiHelper;

	private IAIDataRepositoryAIHelper aiDataRepository;

	private AICommanderMission currentGarrisonMission;

	private AICommanderMission currentMission;

	/// <summary>
	/// Counts refreshes since an active mission was last created. PopulateMission leaves the active
	/// mission alone while this is below 3, and only creating a new one resets it to 0.
	/// </summary>
	private int turnCountSinceLastChange;

	public Region RegionTarget
	{
		get;
		set;
	}

	public bool UnderSiege
	{
		get;
		set;
	}

	public float CurrentRegionEnemyPower
	{
		get;
		set;
	}

	public AICommander_Defense()
		: base(AICommanderMissionDefinition.AICommanderCategory.Defense)
	{
		this.RegionTarget = null;
		this.worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		this.intelligenceAiHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
	}

	public override void ReadXml(XmlReader reader)
	{
		int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		// WriteXml writes -1 when there is no target. Any other value is used directly as an index
		// into the world's region list.
		if (regionIndex != -1)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			World world = game.World;
			this.RegionTarget = world.Regions[regionIndex];
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
		base.WriteXml(writer);
	}

	public override void Load()
	{
		base.Load();
		// A mission whose category contains "Garrison" becomes the garrison mission and any other
		// becomes the active mission, so if several non-garrison missions were saved, the last one
		// in the list wins.
		for (int i = 0; i < this.Missions.Count; i++)
		{
			if (this.Missions[i].MissionDefinition.Category.Contains("Garrison"))
			{
				this.currentGarrisonMission = this.Missions[i];
			}
			else
			{
				this.currentMission = this.Missions[i];
			}
		}
	}

	public override void Release()
	{
		this.RegionTarget = null;
		base.Release();
		this.worldAtlasHelper = null;
		this.intelligenceAiHelper = null;
		this.aiDataRepository = null;
		this.currentGarrisonMission = null;
		this.currentMission = null;
	}

	public override void RefreshMission()
	{
		if (this.RegionTarget == null)
		{
			return;
		}
		this.turnCountSinceLastChange++;
		// The loop runs backwards because cancelling may remove entries from Missions. Stray
		// missions are dropped before the plan is rebuilt.
		for (int i = this.Missions.Count - 1; i >= 0; i--)
		{
			if (this.Missions[i] != this.currentMission && this.Missions[i] != this.currentGarrisonMission)
			{
				this.CancelMission (this.Missions [i]);
			}
		}
		// PopulateMission sets UnderSiege and may replace missions, so it has to run before the
		// missions are evaluated and promoted.
		this.PopulateMission();
		this.EvaluateMission();
		this.PromoteMission();
	}

	public override bool IsMissionFinished(bool forceStep)
	{
		// The commander counts as finished only when the base agrees and the region no longer
		// holds a city owned by this empire. While the empire keeps its city there, the commander
		// stays alive.
		return base.IsMissionFinished(forceStep) && (this.RegionTarget == null || this.RegionTarget.City == null || !(this.RegionTarget.City.Empire == this.Empire));
	}

	public override int GetRecruiterLevel(AICommanderMission mission)
	{
		// Under siege, the garrison mission gets 50 and every other mission gets 100. Without a
		// siege, both use the base level.
		if (mission == this.currentGarrisonMission)
		{
			if (this.UnderSiege)
			{
				return 50;
			}
		}
		else if (this.UnderSiege)
		{
			return 100;
		}
		return base.GetRecruiterLevel(mission);
	}

	public override void PopulateMission()
	{
		Tags tags = new Tags();
		tags.AddTag(this.Category.ToString());
		// A garrison mission is recreated when none is tracked or the tracked one is no longer in
		// Missions, and a stale one is cancelled first. The "Garrison" tag is removed afterwards
		// so the same tag set can be reused for the active mission.
		if (this.currentGarrisonMission == null || !this.Missions.Contains(this.currentGarrisonMission))
		{
			if (this.currentGarrisonMission != null)
			{
				this.CancelMission(this.currentGarrisonMission);
			}
			tags.AddTag("Garrison");
			this.currentGarrisonMission = this.PopulationFirstMissionFromCategory(tags, new object[]
			{
				this.RegionTarget
			});
			tags.RemoveTag("Garrison");
		}
		bool enemiesPresent = false;
		bool isBesieged = false;
		// UnderSiege is recomputed on every call, before the three-refresh check, so
		// GetRecruiterLevel sees the current siege state even on turns when missions are not
		// changed.
		this.UnderSiege = false;
		if (this.RegionTarget.City != null && this.RegionTarget.City.BesiegingEmpire != null)
		{
			isBesieged = true;
			this.UnderSiege = true;
		}
		if (this.GetEstimatedEnemyPowerInRegion() > 0f)
		{
			enemiesPresent = true;
		}
		if (this.turnCountSinceLastChange < 3)
		{
			return;
		}
		bool needsNewMission = false;
		// A siege takes precedence over enemy presence. A replacement is needed when the active
		// mission is missing or of the wrong kind: a Roaming mission that is running when the city
		// becomes besieged is replaced by a SiegeBreaker. With neither a siege nor enemies, the
		// active mission is cancelled and currentMission is cleared, but the counter is
		// not reset.
		if (isBesieged)
		{
			needsNewMission = (this.currentMission == null || !this.currentMission.MissionDefinition.Category.Contains("SiegeBreaker"));
		}
		else if (enemiesPresent)
		{
			needsNewMission = (this.currentMission == null || !this.currentMission.MissionDefinition.Category.Contains("Roaming"));
		}
		else if (this.currentMission != null)
		{
			this.CancelMission(this.currentMission);
			this.currentMission = null;
			return;
		}
		if (!needsNewMission)
		{
			return;
		}
		if (this.currentMission != null)
		{
			this.CancelMission(this.currentMission);
			this.currentMission = null;
		}
		if (isBesieged)
		{
			tags.AddTag("SiegeBreaker");
		}
		else if (enemiesPresent)
		{
			tags.AddTag("Roaming");
		}
		this.currentMission = this.PopulationFirstMissionFromCategory(tags, new object[]
		{
			this.RegionTarget
		});
		this.turnCountSinceLastChange = 0;
	}

	private float ComputeNeededPower()
	{
		// The result is positive when the estimated enemy power exceeds the empire's armies in the
		// region plus the city's own power. For example, 120 enemy power against 80 defence gives
		// 40.
		float estimatedEnemyPowerInRegion = this.GetEstimatedEnemyPowerInRegion();
		float defensivePowerInRegion = this.GetDefensivePowerInRegion();
		return estimatedEnemyPowerInRegion - defensivePowerInRegion;
	}

	private float GetEstimatedEnemyPowerInRegion()
	{
		float estimatedPower = this.intelligenceAiHelper.EvaluateMaxMilitaryPowerOfRegion(this.Empire, this.RegionTarget.Index);
		// Estimates below 10 count as no enemy presence, so a reading of 8 does not trigger a
		// Roaming mission.
		if (estimatedPower < 10f)
		{
			return 0f;
		}
		return estimatedPower;
	}

	private float GetDefensivePowerInRegion()
	{
		float defensivePower = 0f;
		// Only armies standing on one of the region's positions are counted.
		List<WorldPosition> regionPositions = new List<WorldPosition> (this.RegionTarget.WorldPositions);
		DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			foreach (Army army in departmentOfDefense.Armies)
			{
				if (regionPositions.Contains(army.WorldPosition))
				{
					defensivePower += army.GetPropertyValue(SimulationProperties.MilitaryPower);
				}
			}
		}
		if (this.RegionTarget.City != null)
		{
			// The city's military power is added even when no army is in the region.
			defensivePower += this.RegionTarget.City.GetPropertyValue(SimulationProperties.MilitaryPower);
		}
		return defensivePower;
	}

	private void PopulationMissionWithoutSiege()
	{
	}

	private void PopulationMissionUnderSiege()
	{
	}
}
