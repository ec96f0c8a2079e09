/*
 * Runs a war against one Enemy empire by turning intelligence results into scout, siege and
 * city-attack missions. CreateObjective and RefreshObjective reload RegionToScout and
 * CityToAttack; RefreshObjective also counts refreshes during this empire's siege and sets
 * isAutorizedToAssault once besiegeTimer is reached. RefreshMission cancels stale missions, lets
 * PopulateMission add a scout mission for the first region and either a siege mission or, after
 * authorization, an attack mission on currentCityTarget, then marks IsReadyToAttack when a siege
 * mission is running. IsAutorizedToAttack has a public setter and is read by
 * AICommanderMission_AttackCityDefault to hold its attack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_OffensiveWar : AICommander, IXmlSerializable
{
    #region Constructor

    public AICommander_OffensiveWar()
        : base(AICommanderMissionDefinition.AICommanderCategory.War)
    {
        this.RegionToScout = null;
        this.CityToAttack = null;
    }
    #endregion

    #region XML serialization

    public override void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        // An index below zero leaves Enemy null. WriteXml writes -1 for a null enemy, so a missing
        // enemy is restored as null.
        int empireIndex = reader.GetAttribute<int>("EnemyEmpireIndex");

        this.Enemy = null;
        if (empireIndex >= 0)
        {
            var gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            this.Enemy = game.Empires[empireIndex];
        }

        // CurrentCityTargetGUID is read only from version 2 on; older data, a GUID failing
        // IsValid, or an entity that is not a City leaves currentCityTarget as it was.
        if (version >= 2)
        {
            GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("CurrentCityTargetGUID");

            if (targetGUID.IsValid)
            {
                var gameService = Services.GetService<IGameService>();

                IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity);
                this.currentCityTarget = gameEntity as City;
            }
        }

        // Base data is read before the RegionToScout element, in the same order WriteXml writes
        // it; Count is then taken from that element's attributes.
        base.ReadXml(reader);

        int count = reader.GetAttribute<int>("Count");
        if (count > 0)
        {
            var gameService = Services.GetService<IGameService>();

            Game game = gameService.Game as Game;
            World world = game.World;

            this.RegionToScout = new List<Region>();

            reader.ReadStartElement("RegionToScout");
            try
            {
                // Each RegionIndex indexes World.Regions, so the list is rebuilt against the
                // loaded world, and any exception is rethrown unchanged.
                for (int i = 0; i < count; i++)
                {
                    int regionIndex = reader.ReadElementString<int>("RegionIndex");
                    RegionToScout.Add(world.Regions[regionIndex]);
                }
            }
            catch
            {
                throw;
            }
            reader.ReadEndElement("RegionToScout");
        }
        else
        {
            // With a count of zero the whole RegionToScout element is skipped, since WriteXml
            // writes it even for a null or empty list.
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("EnemyEmpireIndex", this.Enemy == null ? -1 : this.Enemy.Index);
        writer.WriteAttributeString<bool>("IsReadyToAttack", IsReadyToAttack);
        writer.WriteAttributeString<bool>("IsAutorizedToAttack", IsAutorizedToAttack);
        writer.WriteAttributeString<ulong>("CurrentCityTargetGUID", (ulong)(this.currentCityTarget == null ? GameEntityGUID.Zero : this.currentCityTarget.GUID));

        base.WriteXml(writer);


        writer.WriteStartElement("RegionToScout");
        writer.WriteAttributeString<int>("Count", this.RegionToScout == null ? 0 : this.RegionToScout.Count);

        if (this.RegionToScout != null)
        {
            for (int i = 0; i < this.RegionToScout.Count; i++)
            {
                writer.WriteElementString<int>("RegionIndex", this.RegionToScout[i].Index);
            }
        }


        writer.WriteEndElement();
    }

    #endregion

    #region Properties

    public Empire Enemy { get; set; }
    public List<Region> RegionToScout { get; set; }
    public List<City> CityToAttack { get; set; }
    public bool IsReadyToAttack { get; private set; }
    public bool IsAutorizedToAttack {get; set;}

    #endregion

    #region Methods

    public override void Initialize()
    {
        base.Initialize();
        IEntityInfoAIHelper entityInfoAIHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
        // The helper's turn count replaces the field's default of 3.
        this.besiegeTimer = entityInfoAIHelper.GetNumberOfTurnInBesiege();
    }


    public override void Release()
    {
        base.Release();

        if (this.RegionToScout != null)
        {
            this.RegionToScout.Clear();
        }

        if (this.CityToAttack != null)
        {
            this.CityToAttack.Clear();
        }
        this.currentCityTarget = null;
        this.Enemy = null;
    }

    #region Objective step
    public override void CreateObjective()
    {
        base.CreateObjective();

        IIntelligenceAIHelper intelligence = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        // 1 - Region
        List<Region> regionsToScout = null;
        // Both lists come back through out parameters and replace the previous ones wholesale.
        intelligence.TryGetListOfRegionToScout_CHEAT(this.Empire, this.Enemy,this.explorationRatio, out regionsToScout);
        this.RegionToScout = regionsToScout;
        // 2 - City
        List<City> cityToAttack = null;
        intelligence.TryGetListOfCityToAttack(this.Empire, this.Enemy, out cityToAttack);
        this.CityToAttack = cityToAttack;
    }

    public override void RefreshObjective()
    {
        IIntelligenceAIHelper intelligence = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        //Update object status
        // 1- Region
        List<Region> regionsToScout = null;
        intelligence.TryGetListOfRegionToScout_CHEAT(this.Empire, this.Enemy, this.explorationRatio, out regionsToScout);
        this.RegionToScout = regionsToScout;
        // 2- City
        List<City> cityToAttack = null;
        intelligence.TryGetListOfCityToAttack(this.Empire, this.Enemy, out cityToAttack);
        this.CityToAttack = cityToAttack;


        // Assault authorization is dropped only when there is no current target; otherwise it
        // keeps whatever an earlier refresh set.
        if(currentCityTarget==null)
        {
            this.isAutorizedToAssault=false;
        }
        // Only the first siege mission found counts, and only while its TargetCity's
        // BesiegingEmpireIndex is this empire's index; TargetCity must be non-null here.
        AICommanderMission tmpBesiege = this.Missions.Find((AICommanderMission match) => { return match is AICommanderMission_BesiegeCityDefault; });
        AICommanderMission_BesiegeCityDefault neededBesiegeMissionDefault = tmpBesiege as AICommanderMission_BesiegeCityDefault;
        if (neededBesiegeMissionDefault != null)
        {
            if (neededBesiegeMissionDefault.TargetCity.BesiegingEmpireIndex == this.Empire.Index)
            {   
                // The count is checked before it is incremented: with besiegeTimer 3 and a count
                // of 0 when the siege mission is created, three refreshes raise it to 3, and the
                // fourth authorizes assault, resets to 0 and leaves the count at 1.
                if(currentBesiegeTurnCount>=besiegeTimer)
                {
                    isAutorizedToAssault=true;
                    this.currentBesiegeTurnCount=0;
                }
                this.currentBesiegeTurnCount++;
            }
        }
    }
    #endregion
    #region Mission step
    // Update the commander mission list by :
    //  - cancelling action that are unrelevant
    //  - adding new one
    //  - evaluating mission that where added previously
    //  - etc ...
    public override void RefreshMission()
    {
        base.RefreshMission();

        // Stale missions are cancelled before PopulateMission checks which mission kinds already
        // exist.
        this.CancelUnrelevantMission();

        this.PopulateMission();

        this.EvaluateMission();

        this.PromoteMission();
        AICommanderMission tmpBesiege = this.Missions.Find((AICommanderMission match) => { return match is AICommanderMission_BesiegeCityDefault; });
        AICommanderMission_BesiegeCityDefault neededBesiegeMissionDefault = tmpBesiege as AICommanderMission_BesiegeCityDefault;
        if (neededBesiegeMissionDefault != null)
        {
            // Only this line writes IsReadyToAttack, and only to true, so once a running siege
            // mission is seen it stays true.
            if (neededBesiegeMissionDefault.Completion == AICommanderMission.AICommanderMissionCompletion.Running)
            {
                this.IsReadyToAttack=true;
            }
        }
    }


    public override bool IsMissionFinished(bool forceStep)
    {
        // The war ends only when Enemy carries the eliminated-empire tag; Enemy must be set before
        // this is called.
        if (this.Enemy.SimulationObject.Tags.Contains(global::Empire.TagEmpireEliminated))
            return true;

        return false;
    }

    public override int GetRecruiterLevel(AICommanderMission mission)
    {

        // Scout missions rank two levels above the base weight and city attacks one: with a base
        // of 3 they get 5 and 4, and any other mission keeps 3.
        int weight = base.GetRecruiterLevel(mission);

        if (mission is AICommanderMission_ScoutDefault)
            return (weight + 2);
        else if (mission is AICommanderMission_AttackCityDefault)
            return (weight + 1);

        return weight;
    }
    public override void PopulateMission()
    {

        // One Tags set carrying the category is reused: each mission kind's tags are added just
        // for its PopulationFirstMissionFromCategory call and removed right after, so later calls
        // do not inherit them.
        Cyrotor.Tags tags = new Cyrotor.Tags();
        tags.AddTag(this.Category.ToString());

        if (this.RegionToScout != null && this.RegionToScout.Count > 0)
        {
            // A scout mission is added only when none exists, aimed at the first region in the
            // list, with Enemy passed along.
            if (!this.Missions.Exists(match => match is AICommanderMission_ScoutDefault))
            {
                tags.AddTag("Scout");
                this.PopulationFirstMissionFromCategory(tags, this.Enemy, this.RegionToScout[0]);
                tags.RemoveTag((StaticString)"Scout");
            }
        }
        if (this.CityToAttack != null && CityToAttack.Count > 0)
        {

            // Once assault is authorized, an attack mission on currentCityTarget is added if none
            // exists, and this method starts no new siege.
            if(this.isAutorizedToAssault)
            {
                if (!this.Missions.Exists(match => match is AICommanderMission_AttackCityDefault))
                {
                    tags.AddTag("Offense");
                    this.PopulationFirstMissionFromCategory(tags, this.currentCityTarget);
                    tags.RemoveTag((StaticString)"Offense");
                }
            }
            else
            {
                // While the assault is not authorized, the target follows the head of the list
                // only when no siege mission is running, so an ongoing siege keeps its city.
                bool hasBesiegeMission = this.Missions.Exists(match => match is AICommanderMission_BesiegeCityDefault);
                if (!hasBesiegeMission || this.currentCityTarget == null)
                {
                    this.currentCityTarget = this.CityToAttack[0];
                }
                if (!hasBesiegeMission)
                {
                    // Starting a new siege restarts the count that RefreshObjective compares
                    // against besiegeTimer.
                    this.currentBesiegeTurnCount=0;
                    tags.AddTag("Offense");
                    tags.AddTag("City");
                    this.PopulationFirstMissionFromCategory(tags, this.currentCityTarget);
                    tags.RemoveTag((StaticString)"City");
                    tags.RemoveTag((StaticString)"Offense");
                }
            }

        }
    }

    private void CancelUnrelevantMission()
    {
        // Walking from the last index keeps earlier indices valid if CancelMission removes the
        // entry; a scout mission is cancelled when its region is not in RegionToScout or the list
        // is null.
        for (int i = this.Missions.Count - 1; i >= 0; i--)
        {
            if (this.Missions[i] is AICommanderMission_ScoutDefault)
            {
                AICommanderMission_ScoutDefault m = (this.Missions[i] as AICommanderMission_ScoutDefault);
                if (this.RegionToScout == null || !this.RegionToScout.Contains(m.RegionTarget))
                {
                    this.CancelMission(this.Missions[i]);
                }
            }
        }

        // When another empire besieges the current target, the first siege mission and the first
        // attack mission found are cancelled; currentCityTarget itself is left as it is here.
        if (this.currentCityTarget != null && this.currentCityTarget.BesiegingEmpire != null && this.currentCityTarget.BesiegingEmpireIndex != this.Empire.Index)
        {
            AICommanderMission tmpBesiege = this.Missions.Find((AICommanderMission match) => { return match is AICommanderMission_BesiegeCityDefault; });
            if (tmpBesiege!=null)
            {
                this.CancelMission(tmpBesiege);
            }

            AICommanderMission tmpAttack = this.Missions.Find((AICommanderMission match) => { return match is AICommanderMission_AttackCityDefault; });
            if(tmpAttack != null)
            {
                this.CancelMission(tmpAttack);
            }
        }

    }
    #endregion

    #endregion
    private float explorationRatio=0.7f;
    private City currentCityTarget;
    /// <summary>
    /// Set by RefreshObjective after besiegeTimer siege refreshes; PopulateMission reads it to
    /// choose between besieging and assaulting.
    /// </summary>
    private bool isAutorizedToAssault;
    private int besiegeTimer=3;
    /// <summary>
    /// Refreshes counted during this empire's current siege, reset when a siege mission is created
    /// or assault is authorized.
    /// </summary>
    private int currentBesiegeTurnCount;
}
